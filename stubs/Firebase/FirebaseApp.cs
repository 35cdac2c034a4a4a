// Stand-in for the Firebase core SDK for Unity: the dependencies are there unless a test says otherwise.
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available, UnavailableOther }

    public sealed class FirebaseApp
    {
        // Only tests set it, to play a device without Google Play services.
        public static DependencyStatus dependencyStatus = DependencyStatus.Available;

        public static DependencyStatus CheckDependencies()
        {
            return dependencyStatus;
        }

        public static Task FixDependenciesAsync()
        {
            return Task.CompletedTask;
        }
    }
}
