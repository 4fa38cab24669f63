// Stand-in for the Java API that the app calls (Mono.Android): base object, exceptions, reflection, UUID.
using System;
using System.Linq;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
        }
    }

    public class Exception : System.Exception
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class Class : Object
    {
        readonly Type type;

        Class(Type type)
        {
            this.type = type;
        }

        public static Class FromType(Type type) => new Class(type);

        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes)
        {
            // This matches the name ignoring case and checks only the parameter count among public
            // methods, whereas Java matches the exact name and the parameter types among the
            // class's own declared methods.
            var method = type.GetMethods().FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase) && m.GetParameters().Length == parameterTypes.Length);
            if (method == null)
            {
                throw new Exception("NoSuchMethodException: " + name);
            }
            return new Reflect.Method(method);
        }
    }
}

namespace Java.Lang.Reflect
{
    public class Method : Java.Lang.Object
    {
        readonly System.Reflection.MethodInfo method;

        internal Method(System.Reflection.MethodInfo method)
        {
            this.method = method;
        }

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args)
        {
            return method.Invoke(obj, args) as Java.Lang.Object;
        }
    }
}

namespace Java.Util
{
    public class UUID : Java.Lang.Object
    {
        readonly Guid value;

        UUID(Guid value)
        {
            this.value = value;
        }

        public static UUID FromString(string name) => new UUID(Guid.Parse(name));

        public override string ToString() => value.ToString();

        public override bool Equals(object obj) => obj is UUID other && other.value == value;

        public override int GetHashCode() => value.GetHashCode();
    }
}

namespace Java.IO
{
    public class FileDescriptor : Java.Lang.Object
    {
        internal string Path;
    }
}
