// Stand-in for the Android device (AndroidJavaClass / AndroidJavaObject): it logs every call and returns
// defaults (a new stand-in object where an object is asked for); it never throws.
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Calls only log and return defaults here; Unity's AndroidJavaObject invokes the Java method
    /// through JNI.
    /// </summary>
    public class AndroidJavaObject
    {
        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Debug.Log("Android: new " + className + "(" + Join(args) + ")");
        }

        static string Join(object[] args) => string.Join(", ", (args ?? new object[0]).Select(a => a?.ToString() ?? "null"));

        static T Default<T>(string member) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(member) : default(T);

        public T GetStatic<T>(string fieldName)
        {
            Debug.Log("Android: " + className + "." + fieldName);
            return Default<T>(className + "." + fieldName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            Debug.Log("Android: " + className + "." + methodName + "(" + Join(args) + ")");
            return Default<T>(className + "." + methodName);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Debug.Log("Android: " + className + "." + methodName + "(" + Join(args) + ")");
            return Default<T>(className + "." + methodName);
        }

        public void Call(string methodName, params object[] args) => Call<object>(methodName, args);

        public override string ToString() => className;
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
