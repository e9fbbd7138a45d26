/*
 * Serializable per-user records that count correct and wrong answers for each music question bank
 * type.
 */
using System.Collections.Generic;

[System.Serializable]
public class MusicRecord
{
    public List<RecordItem> Records = new List<RecordItem>();
}

[System.Serializable]
public class RecordItem
{
    public int Id;
    public int userId;

    public int ErrorNum;
    public int SuccessNum;

    public MusicType QuestionBankTypeId;
}
