using System.Drawing;

namespace SolvaTra.Common.Objects.Producteev
{
    /// <summary>
    /// A task priority from 0 (none) to 5 (highest) as the priority pickers list it: its name and the colour of its star.
    /// </summary>
    public sealed class ProducteevPriority
    {
        private static readonly Color[] _colors =
        {
            Color.FromArgb(204, 204, 204), Color.FromArgb(92, 167, 124), Color.FromArgb(74, 144, 226),
            Color.FromArgb(245, 166, 35), Color.FromArgb(232, 93, 4), Color.FromArgb(208, 2, 27)
        };

        public ProducteevPriority(int priority, string name)
        {
            Priority = priority;
            Name = name;
        }

        public int Priority { get; private set; }

        public string Name { get; private set; }

        public Color IconColor
        {
            get { return GetPriorityColor(Priority); }
        }

        /// <summary>
        /// The star colour of the priority; priorities outside 0 to 5 take the nearest one.
        /// </summary>
        public static Color GetPriorityColor(int priority)
        {
            return _colors[priority < 0 ? 0 : priority >= _colors.Length ? _colors.Length - 1 : priority];
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
