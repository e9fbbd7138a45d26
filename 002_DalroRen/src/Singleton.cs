/// <summary>
/// 泛型单例是非Unity对象，没有使用其生命周期等内置方法，所以可以作用到非对象类型
/// 泛型单例使用方式
/// 
/// 使用方式：
/// 
/// 单例处理的对象，需要继承Singleton类，填入处理的对象类型：
/// public class TestSingleton : Singleton<TestSingleton>
/// {
///     //正常的单例处理逻辑
///     public void Test()
///     {
///         Debug.LogError("Test");
///     }
/// }
/// 如果想要测试时，只需在一个Update脚本中书写如下内容
/// private void Start()
/// {
///     //单例调用方式
///     TestSingleton.Instance.Test();
/// }
/// </summary>
/// <typeparam name="T"></typeparam>
public class Singleton<T> where T : class, new()
{
    private static T _instance;
    public static T Instance
    {
        get
        {
            if (_instance == null)
            {
                // 加锁处理，防止多线程同时访问，生成多个实例的情况。
                lock (syslock)
                {
                    if (_instance == null)
                    {
                        _instance = new T();
                    }
                }
            }

            return _instance;
        }
    }
    static readonly object syslock = new object();
}
