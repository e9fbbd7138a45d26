/*
 * Animation hooks: two start variants with completion callbacks, game start, end, and cleanup.
 */
using System;

public interface IGameAnim
{
    void StartAnim(Action action, bool needCameraAnim);
    void StartAnim2(Action action);

    void StartGame();

    void EndAnim(int right, Action action);

    void Clear();
}
