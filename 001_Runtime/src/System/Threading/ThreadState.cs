/*
 * Declares an internal three-member enum named ThreadState in the System.Threading namespace.
 */
namespace System.Threading
{
    internal enum ThreadState
    {
        Running,
        Suspended,
        Preparing
    }
}
