/// <summary>
/// Lists view layers from bottom to top, plus music categories with explicit codes starting at 1
/// and player animation states starting at Idle 0.
/// </summary>
public enum ViewLayer
{
    Base,  //最底层,如背景
    UI,    //一般层级
    Top,   //最顶层
}


[System.Serializable]
public enum MusicType
{
    TikTok = 1,	/* 抖音 */
    Fashion = 2,	    /* 时尚 */
    Nostalgic = 3,	/* 怀旧 */
    Audio = 4,	    /* 声音 */
    Overseas = 5,	/* 国外 */
}
public enum PlayerState
{
    Idle = 0,
    Jump,		//起跳
    Dance,		//跳舞
    Run,		//跑步
    Scare,		//惊吓
    Fail,
    Win,
    TurnBack,	//转身
}
