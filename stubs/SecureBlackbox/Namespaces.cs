// Stand-in for SecureBlackbox (not available here): namespaces that callers import but use nothing from
// (securebox.md §2.1); each holds one tiny placeholder type so that the `using` line binds.
namespace SBRSA
{
    public static class Placeholder { }
}

namespace SBPKICommon
{
    public static class Placeholder { }
}
