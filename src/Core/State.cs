/*
 * Four stages a run can be in, numbered 0 to 3.
 */
namespace winBundle.Core
{
    public enum State
    {
        Setup = 0,
        InstallApp = 1,
        OperationCompleted = 2,
        Error = 3
    }
}
