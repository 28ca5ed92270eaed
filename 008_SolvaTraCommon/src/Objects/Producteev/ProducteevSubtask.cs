using System.Drawing;

namespace SolvaTra.Common.Objects.Producteev
{
    /// <summary>
    /// A check-list entry of a task; Status 1 is open, 0 is done.
    /// </summary>
    public sealed class ProducteevSubtask : ProducteevObjectBase
    {
        public ProducteevSubtask(string id, string name, int status)
        {
            Id = id;
            Name = name;
            Status = status;
        }

        public override string Id { get; }

        public override string Name { get; }

        public int Status { get; }

        public bool Done
        {
            get { return Status == 0; }
        }

        /// <summary>
        /// A ticked box when done, an empty one when open.
        /// </summary>
        public override char Icon
        {
            get { return Done ? '\u2611' : '\u2610'; }
        }

        public override Color IconColor
        {
            get { return Done ? Color.FromArgb(76, 175, 80) : base.IconColor; }
        }
    }
}
