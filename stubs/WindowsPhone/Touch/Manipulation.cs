// Stand-in for Silverlight for Windows Phone: System.Windows.Input's manipulation event arguments (the device raises them).
using System;
using System.Windows;

namespace System.Windows.Input
{
    /// <summary>
    /// A change of a manipulation: its translation.
    /// </summary>
    public class ManipulationDelta
    {
        internal ManipulationDelta(Point translation)
        {
            this.Translation = translation;
        }

        public Point Translation { get; private set; }
    }

    /// <summary>
    /// The velocities of a manipulation when the finger left the screen.
    /// </summary>
    public class ManipulationVelocities
    {
        internal ManipulationVelocities(Point linearVelocity)
        {
            this.LinearVelocity = linearVelocity;
        }

        public Point LinearVelocity { get; private set; }
    }

    /// <summary>
    /// Arguments of ManipulationStarted: where the finger came down, relative to the touched element.
    /// </summary>
    public class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        public Point ManipulationOrigin { get; internal set; }
    }

    /// <summary>
    /// Arguments of ManipulationDelta: the move since the last delta and since the start.
    /// </summary>
    public class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        public Point ManipulationOrigin { get; internal set; }

        public ManipulationDelta DeltaManipulation { get; internal set; }

        public ManipulationDelta CumulativeManipulation { get; internal set; }
    }

    /// <summary>
    /// Arguments of ManipulationCompleted: the whole move, the release velocity and whether it was a flick.
    /// </summary>
    public class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }

        public Point ManipulationOrigin { get; internal set; }

        public ManipulationDelta TotalManipulation { get; internal set; }

        public ManipulationVelocities FinalVelocities { get; internal set; }

        public bool IsInertial { get; internal set; }
    }
}
