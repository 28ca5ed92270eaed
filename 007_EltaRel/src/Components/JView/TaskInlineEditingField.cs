/*
 * Names the task fields editable inline, from Status through Priority.
 */
namespace EltaRel.Components.JView
{
    internal enum TaskInlineEditingField
    {
        Status,
        Title,
        Assignee,
        Follower,
        Label,
        Schedule,
        Repeat,
        Subtask,
        Priority
    }
}
