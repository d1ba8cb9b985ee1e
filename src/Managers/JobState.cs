/*
 * Enumerates four job phases, numbered 0 to 3 in declaration order.
 */
namespace Fachlagerrist.Managers
{
    public enum JobState { Idle, ClockedIn, TaskActive, ClockedOut }
}
