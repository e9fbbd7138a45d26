/*
 * Sign-in response holding last, canSign and a list of sign entries that starts empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class SignInfo
{
    public int last;
    public bool canSign;
    public List<SignItem> signs=new List<SignItem>();
}
