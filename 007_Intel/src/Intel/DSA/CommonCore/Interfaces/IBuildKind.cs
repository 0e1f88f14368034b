/*
 * Declares checks for whether the build is production, beta or development, with a setter for the
 * assembly that is involved.
 */
namespace Intel.DSA.CommonCore.Interfaces
{
    using System.Reflection;

    public interface IBuildKind
    {
        void SetAssembly(Assembly assembly);

        bool IsProdBuild();

        bool IsBetaBuild();
        
        bool IsDevBuild();
    }
}
