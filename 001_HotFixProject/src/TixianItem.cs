/// <summary>
/// Shapes for a withdrawal option (id, amount) and a withdrawal record (id, time, state).
/// </summary>
public class TixianItem
{
    public int Id;
    public int Num;
}
public class TixianRecord
{
    public int Id;
    public int Time;
    public int state;

}
