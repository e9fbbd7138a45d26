/*
 * Stores a three-part version number as a ScriptableObject asset. It formats the number as dotted
 * text, and clone copies the three parts into a new instance.
 */
using UnityEngine;

public class VersionConfig : ScriptableObject
{
    public int Code1;
    public int Code2;
    public int Code3;

    public string VersionCode
    {
        get
        {
            // Joins the parts with dots: Code1=1, Code2=4 and Code3=0 give "1.4.0".
            return Code1 + "." + Code2 + "." + Code3;
        }
    }

    public VersionConfig clone()
    {
        VersionConfig o = CreateInstance<VersionConfig>();
        o.Code1 = Code1;
        o.Code2 = Code2;
        o.Code3 = Code3;
        return o;
    }
}
