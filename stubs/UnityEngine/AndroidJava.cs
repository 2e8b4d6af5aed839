// Stand-in for the Unity engine: AndroidJavaObject and AndroidJavaClass. There is no Java here: calls do
// nothing and return a default (a blank AndroidJavaObject where one is asked for).
namespace UnityEngine
{
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }

        internal AndroidJavaObject() { }

        static T Blank<T>()
        {
            if (typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject();
            if (typeof(T) == typeof(string))
                return (T)(object)"";
            return default(T);
        }

        public void Call(string methodName, params object[] args) { }

        public T Call<T>(string methodName, params object[] args)
        {
            return Blank<T>();
        }

        public T Get<T>(string fieldName)
        {
            return Blank<T>();
        }

        public T GetStatic<T>(string fieldName)
        {
            return Blank<T>();
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) { }
    }
}
