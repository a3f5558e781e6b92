/*
 * Six status values: none, queued, running, and three ending outcomes.
 */
namespace Common {
using System.Windows;
using System.Windows.Threading;

public enum BackWorkerStatus {
    None,
    Queued,
    Running,
    Completed,
    Canceled,
    Faulted
    }
}
