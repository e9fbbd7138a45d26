/*
 * Samples a curve through the given control points and returns point+1 positions from t=0 to t=1.
 * Three points use a closed-form quadratic, while four or more use repeated pairwise
 * interpolation. The static lists pos and fixPath carry the points between GetPath and its
 * helpers, so calls must not overlap.
 */
using System.Collections.Generic;
using UnityEngine;


public static class BezierTool
{
    public static Vector3[] GetPath(Vector3[] paths, int point = 200)
    {
        // Two points come back unchanged, not sampled; for example, point=200 would otherwise give
        // 201 positions.
        if (paths.Length == 2)
            return paths;

        pos.Clear();
        fixPath.Clear();
        for(int i = 0;i < paths.Length;++i)
        {
            fixPath.Add(paths[i]);
            pos.Add(paths[i]);
        }
        List<Vector3> list;
        if (paths.Length == 3)
        {
            list = new List<Vector3>();
            for (int i = 0; i <= point; ++i)
            {
                list.Add(Get3PointPosition(i * (1f / point)));
            }
        }
        else
        {
            list = new List<Vector3>();
            for (int i = 0; i <= point; ++i)
            {
                list.Add(GetPosition(i * (1f / point)));
            }
        }             
        return list.ToArray();    
    }

    private static readonly List<Vector3> pos = new List<Vector3>();
    private static readonly List<Vector3> fixPath = new List<Vector3>();

    static Vector3 Get3PointPosition(float t)
    {
        var pos0 = pos[0];
        var pos1 = pos[1];
        var pos2 = pos[2];

        // At t=0.5 the terms sum to pos1, so the curve passes through the middle point instead of
        // only bending toward it, and it ends at pos2 when t=1.
        Vector3 p = Mathf.Pow(t, 2f) * (2f * pos2 - 4f * pos1 + 2f * pos0) + (4f * pos1 - 3f * pos0 - pos2) * t + pos0;
        return p;
    }

    static Vector3 GetPosition(float t)
    {
        // fixPath is refilled for every t because FixPath shrinks it in place.
        fixPath.Clear();
        foreach(var point in pos)
        {
            fixPath.Add(point);
        }
        FixPath(t);
        //p = (p1 - p0) * t + p0;
        var p = (fixPath[1] - fixPath[0]) * t + fixPath[0];
        return p;
    }

    /// <summary>
    /// Each pass replaces every adjacent pair with its point at t, turning n points into n-1 (four
    /// become three, then two).
    /// </summary>
    static void FixPath(float t)
    {
        if (fixPath.Count == 2) return;
        int length = fixPath.Count - 1;
        int j = 0;
        for(int i = 0; i < length;++i)
        {
            //第一次新增所有中间点
            fixPath.Insert(j + 1, (fixPath[j + 1] - fixPath[j]) * t + fixPath[j]);
            j += 2;
        }
        length = fixPath.Count -1;
        int b = 2;
        for (int i=2;i<length;i+=2)
        {
            //第二次删除之前的点，仅保存间隔点
            fixPath.RemoveAt(b);
            ++b;
        }
        //Remove begin and end
        fixPath.RemoveAt(0);
        fixPath.RemoveAt(fixPath.Count - 1);
        if(fixPath.Count > 2)
        {
            FixPath(t);
        }
    }
}
