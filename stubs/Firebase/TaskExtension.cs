// Stand-in for Firebase's task extensions: the continuation runs on the engine's main thread, as the SDK runs it on Unity's.
using System;
using System.Threading.Tasks;

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            return task.ContinueWith(continuation, UnityEngine.Engine.scheduler);
        }
    }
}
