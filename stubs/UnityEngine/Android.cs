// Stand-in for the Unity engine: the bridge to Java (AndroidJavaObject, AndroidJavaClass,
// AndroidJavaProxy). There is no Java side here: a call is logged with its arguments and returns
// the default value of its return type, and no proxy is ever called back.
using System.Linq;

namespace UnityEngine
{
    public class AndroidJavaObject
    {
        readonly string className;

        internal AndroidJavaObject(string className) { this.className = className; }

        void Log(string call, string name, params object[] args) { Debug.Log("[AndroidJava] " + className + "." + call + "(" + string.Join(", ", new object[] { name }.Concat(args)) + "): no Java side"); }

        public T Call<T>(string methodName, params object[] args) { Log("Call", methodName, args); return default(T); }
        public void CallStatic(string methodName, params object[] args) { Log("CallStatic", methodName, args); }
        public T GetStatic<T>(string fieldName) { Log("GetStatic", fieldName); return default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public class AndroidJavaProxy
    {
        public AndroidJavaProxy(string javaInterface) { }
    }
}
