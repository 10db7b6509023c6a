/*
 * Four log levels, valued 0 to 3 in declared order.
 */
namespace InstanceControllerWorker.ManageCommands
{
    public enum LogLevels
    {
        Information,
        Status,
        Error,
        Debug
    }
}
