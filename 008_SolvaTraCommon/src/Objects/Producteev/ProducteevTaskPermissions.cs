/*
 * Bit flags for the edit rights on a task. Several names share each bit, so code using different
 * names reads and writes the same value.
 */
using System;

namespace SolvaTra.Common.Objects.Producteev
{
    /// <summary>
    /// What the user may change on a task, as the "permissions" number of the task service.
    /// </summary>
    [Flags]
    public enum ProducteevTaskPermissions
    {
        None = 0,
        EditTitle = 1,
        CanEditTitle = EditTitle,
        Title = EditTitle,
        EditStatus = 2,
        CanEditStatus = EditStatus,
        ChangeWorkingStatus = EditStatus,
        EditPriority = 4,
        CanEditPriority = EditPriority,
        ChangePriority = EditPriority,
        Priority = EditPriority,
        EditDeadline = 8,
        CanEditSchedule = EditDeadline,
        UpdateSchedule = EditDeadline,
        EditAssignees = 16,
        CanEditAssignee = EditAssignees,
        UpdateAssignees = EditAssignees,
        EditFollowers = 32,
        CanEditFollowers = EditFollowers,
        UpdateFollowers = EditFollowers,
        EditLabels = 64,
        CanEditLabels = EditLabels,
        UpdateLabels = EditLabels,
        EditSubtasks = 128,
        CanEditSubTask = EditSubtasks,
        UpdateSubtasks = EditSubtasks,
        AddNotes = 256,
        AddComment = AddNotes,
        /// <summary>
        /// All is 511, the sum of the nine bits from 1 through 256, so it grants every right. For
        /// example, EditTitle|EditPriority is 5, and HasFlag(All) is true only when all nine bits
        /// are set.
        /// </summary>
        All = 511
    }
}
