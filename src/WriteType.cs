/*
 * Message kinds; ConsoleWriter maps each to a label and colour.
 */
namespace Zone_Fix
{
    internal enum WriteType
    {
        Information = 0,
        Error = 1,
        Debug = 2
    }
}
