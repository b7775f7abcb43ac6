// Stand-ins for Java.Lang and Java.IO.
namespace Java.Lang
{
    public class Object;

    public sealed class String(string value) : Object
    {
        public override string ToString() => value;
    }
}

namespace Java.IO
{
    public class File(string path) : Lang.Object
    {
        public string Path => path;
    }
}
