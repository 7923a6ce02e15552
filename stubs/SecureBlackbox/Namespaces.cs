// Stand-in for SecureBlackbox (not available here): namespaces that callers import but use nothing from
// (SBRSA, SBPKICommon, ...); each holds one tiny placeholder type so that the `using` line binds.
namespace SBRSA
{
    public static class Placeholder { }
}

namespace SBPKICommon
{
    public static class Placeholder { }
}
