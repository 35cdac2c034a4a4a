// Stand-in for Unity's Android bridge (AndroidJavaObject, AndroidJavaClass): calls go by reflection to the C# classes named like the Java classes.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        const BindingFlags INSTANCE = BindingFlags.Public | BindingFlags.Instance;
        const BindingFlags STATIC = BindingFlags.Public | BindingFlags.Static;

        protected Type type;
        protected object target;

        public AndroidJavaObject(string className, params object[] args)
        {
            type = FindClass(className);
            ConstructorInfo[] ctors = type.GetConstructors();
            object[] values;
            target = ((ConstructorInfo)Match(ctors, className, args, out values)).Invoke(BindingFlags.DoNotWrapExceptions, null, values, null);
        }

        protected AndroidJavaObject(Type type)
        {
            this.type = type;
        }

        AndroidJavaObject(object target)
        {
            this.target = target;
            type = target.GetType();
        }

        protected static Type FindClass(string className)
        {
            // Looks the name up as a C# type, with Java's $ for nested classes turned into +,
            // rather than loading a Java class through JNI as Unity does.
            return Type.GetType(className.Replace('$', '+'), true);
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(target, INSTANCE, methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return Wrap<T>(Invoke(target, INSTANCE, methodName, args));
        }

        public void CallStatic(string methodName, params object[] args)
        {
            Invoke(null, STATIC, methodName, args);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return Wrap<T>(Invoke(null, STATIC, methodName, args));
        }

        public T GetStatic<T>(string fieldName)
        {
            FieldInfo field = type.GetField(fieldName, STATIC);
            if (field != null)
            {
                return Wrap<T>(field.GetValue(null));
            }
            return Wrap<T>(type.GetProperty(fieldName, STATIC).GetValue(null));
        }

        /// <summary>
        /// Only drops the C# target; Unity's Dispose releases the reference to the Java object.
        /// </summary>
        public void Dispose()
        {
            target = null;
        }

        object Invoke(object obj, BindingFlags flags, string methodName, object[] args)
        {
            object[] values;
            MethodBase method = Match(type.GetMethods(flags), methodName, args, out values);
            return method.Invoke(obj, BindingFlags.DoNotWrapExceptions, null, values, null);
        }

        /// <summary>
        /// Takes the first public method with that name and argument count whose arguments convert,
        /// while Unity picks the Java method by a JNI signature built from the argument types.
        /// </summary>
        MethodBase Match(MethodBase[] methods, string methodName, object[] args, out object[] values)
        {
            foreach (MethodBase method in methods)
            {
                ParameterInfo[] parameters = method.GetParameters();
                if ((method.IsConstructor || method.Name == methodName) && parameters.Length == args.Length)
                {
                    values = new object[args.Length];
                    int i = 0;
                    while (i < args.Length && Convert(args[i], parameters[i].ParameterType, out values[i]))
                    {
                        i++;
                    }
                    if (i == args.Length)
                    {
                        return method;
                    }
                }
            }
            throw new MissingMethodException(type.FullName, methodName);
        }

        static bool Convert(object arg, Type to, out object value)
        {
            AndroidJavaObject javaObject = arg as AndroidJavaObject;
            value = javaObject != null ? javaObject.target : arg;
            if (value == null || to.IsInstanceOfType(value))
            {
                return value != null || !to.IsValueType;
            }
            if (to.IsPrimitive && value.GetType().IsPrimitive)
            {
                value = System.Convert.ChangeType(value, to);
                return true;
            }
            return false;
        }

        static T Wrap<T>(object result)
        {
            if (result == null)
            {
                return default(T);
            }
            if (result is T)
            {
                return (T)result;
            }
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(result);
            }
            return (T)System.Convert.ChangeType(result, typeof(T));
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(FindClass(className))
        {
        }
    }
}
