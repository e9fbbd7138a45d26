/// <summary>
/// 游戏界面接口
/// </summary>
public interface IGame
{
    /// <summary>
    /// The params array lets callers pass any number of arguments, or none.
    /// </summary>
    void Enter(params object[] parameters);
    void Exit();
    void Clear();
}
