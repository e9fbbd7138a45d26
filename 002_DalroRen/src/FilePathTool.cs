/*
 * Turns backslash separators into forward slashes so that paths use one separator form.
 */
using UnityEngine;
public class FilePathTool : Singleton<FilePathTool>
{
    public string Normalization(string path)
    {
        return Process(path, "/");
    }

    private string Process(string path, string Separator)
    {
        // For example, C:\dir\\file becomes C:\dir/file here and C:/dir/file after the next
        // replace.
        path = path.Replace(@"\\", Separator);
        path = path.Replace(@"\", Separator);
        path = path.Replace(@"/", Separator);
        //最后替换防止上面替换出现//这种情况
        path = path.Replace(@"//", Separator);
        path = path.Replace(@"/\", Separator);
        path = path.Replace(@"\/", Separator);
        return path;
    }

}
