// Stand-ins for Android.OS, Android.Net, Android.Runtime and Android.Gms.Tasks.
namespace Android.OS
{
    public class Bundle;
}

namespace Android.Net
{
    public class Uri(string uri)
    {
        public override string ToString() => uri;
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer }
}

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    public class Task(Java.Lang.Object? result) : Java.Lang.Object
    {
        public bool IsSuccessful => result is not null;
        public Java.Lang.Object? Result => result;

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            // Runs the listener at once; Play services queues it on the main thread.
            listener.OnComplete(this);
            return this;
        }
    }
}
