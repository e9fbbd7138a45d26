/*
 * Deep-copies an object graph by binary-serializing it into memory and deserializing it back, so
 * each type it reaches must be serializable.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public static class DeepCopy
{
    public static object Copy(object obj)
    {
        object objCopy = null;
        //将对象序列化成内存流  
        using (Stream objectStream = new MemoryStream())
        {
            //使用二进制序列化数据  
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(objectStream, obj);
            // Rewinds to the start so that Deserialize reads the bytes that were just written.
            objectStream.Seek(0, SeekOrigin.Begin);
            objCopy = formatter.Deserialize(objectStream);
            objectStream.Close();
        }
        //将内存流反序列化成对象并返回  
        return objCopy;
    }
}
