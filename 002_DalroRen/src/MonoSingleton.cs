using UnityEngine;
/// <summary>
/// 泛型单例是有Unity 对象 拥有生命周期方法的单例等
/// 
/// 泛型单例使用方式：
/// 
/// 单例处理的对象，需要继承MonoSingleton类，填入处理的对象类型：
/// public class TestSingleton : MonoSingleton<TestSingleton>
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
/// 注意：单例调用方式必须在Awake阶段执行后，才可使用，因为实例化在Awake中执行的。只要在Awake阶段执行后，那么任何时间都可以调用
/// </summary>
/// <typeparam name="T"></typeparam>
public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    protected static T _instance;
    public static T Instance
    {
        get
        {
            if (null == _instance)
            {
                // 动态添加单例脚本到场景中，使游戏对象可以执行生命周期等方法。
                GameObject go = new GameObject();
                go.name = typeof(T).Name;
                go.AddComponent<T>();
            }

            return _instance;
        }
    }

    protected virtual void Awake()
    {

        if (null == _instance)
        {
            _instance = this as T;
        }
        else
        {
            Destroy(this);
        }


    }

}
