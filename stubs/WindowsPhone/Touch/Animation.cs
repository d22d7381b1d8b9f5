// Stand-in for Silverlight for Windows Phone: System.Windows.PropertyPath and System.Windows.Media.Animation.
// No time passes here: Storyboard.Begin puts each target at its last key frame's value at once.
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;

namespace System.Windows
{
    /// <summary>
    /// A path to one property: "ScaleX", "(Canvas.Left)".
    /// </summary>
    public class PropertyPath
    {
        public PropertyPath(string path)
        {
            this.Path = path;
        }

        public string Path { get; private set; }

        /// <summary>
        /// Sets the property the path names on the target: a dependency property (an attached one written
        /// "(Owner.Name)") or else a CLR property.
        /// </summary>
        internal void SetValue(object target, object value)
        {
            string step = this.Path.Trim('(', ')', ' ');
            int dot = step.LastIndexOf('.');
            string name = step.Substring(dot + 1);
            Type owner = dot > 0 ? PropertyPath.FindType(step.Substring(0, dot)) : target.GetType();
            FieldInfo field = owner == null ? null : owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            DependencyProperty dp = field == null ? null : field.GetValue(null) as DependencyProperty;
            PropertyInfo property = dp == null ? target.GetType().GetProperty(name) : null;
            if (dp != null && target is DependencyObject)
            {
                ((DependencyObject)target).SetValue(dp, value);
            }
            else if (property != null)
            {
                property.SetValue(target, value, null);
            }
            else
            {
                throw new InvalidOperationException(string.Format("Cannot resolve TargetProperty {0} on {1}.", this.Path, target.GetType().Name));
            }
        }

        private static Type FindType(string name)
        {
            foreach (Type type in typeof(PropertyPath).Assembly.GetExportedTypes())
            {
                if (type.Name == name)
                {
                    return type;
                }
            }
            return null;
        }
    }
}

namespace System.Windows.Media.Animation
{
    /// <summary>
    /// Base of animations and storyboards.
    /// </summary>
    public abstract class Timeline : DependencyObject
    {
        public event EventHandler Completed;

        internal void RaiseCompleted()
        {
            if (this.Completed != null)
            {
                this.Completed(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The timelines of a storyboard.
    /// </summary>
    public class TimelineCollection : Collection<Timeline>
    {
    }

    /// <summary>
    /// A group of animations with their targets. Begin sets each target to its animation's final value at once
    /// and raises Completed through the dispatcher.
    /// </summary>
    public class Storyboard : Timeline
    {
        private static readonly DependencyProperty TargetProperty = DependencyProperty.RegisterAttached("Target", typeof(DependencyObject), typeof(Storyboard), null);
        private static readonly DependencyProperty TargetPropertyProperty = DependencyProperty.RegisterAttached("TargetProperty", typeof(PropertyPath), typeof(Storyboard), null);

        private readonly TimelineCollection children = new TimelineCollection();

        public TimelineCollection Children
        {
            get { return this.children; }
        }

        public static void SetTarget(Timeline timeline, DependencyObject target)
        {
            timeline.SetValue(TargetProperty, target);
        }

        public static void SetTargetProperty(Timeline element, PropertyPath path)
        {
            element.SetValue(TargetPropertyProperty, path);
        }

        public void Begin()
        {
            foreach (Timeline child in this.children)
            {
                DoubleAnimationUsingKeyFrames animation = child as DoubleAnimationUsingKeyFrames;
                if (animation == null || animation.KeyFrames.Count == 0)
                {
                    continue;
                }
                DependencyObject target = (DependencyObject)child.GetValue(TargetProperty);
                PropertyPath path = (PropertyPath)child.GetValue(TargetPropertyProperty);
                if (target == null || path == null)
                {
                    throw new InvalidOperationException("A storyboard's animation has no Storyboard.Target or Storyboard.TargetProperty.");
                }
                DoubleKeyFrame last = animation.KeyFrames[0];
                foreach (DoubleKeyFrame keyFrame in animation.KeyFrames)
                {
                    if (keyFrame.KeyTime.TimeSpan >= last.KeyTime.TimeSpan)
                    {
                        last = keyFrame;
                    }
                }
                path.SetValue(target, last.Value);
            }
            this.Dispatcher.BeginInvoke(new Action(this.RaiseCompleted));
        }

        /// <summary>
        /// Nothing to release: Begin set each final value as the target's own value, none is held.
        /// </summary>
        public void Stop()
        {
        }
    }

    /// <summary>
    /// The key frames of an animation.
    /// </summary>
    public class DoubleKeyFrameCollection : Collection<DoubleKeyFrame>
    {
    }

    /// <summary>
    /// Animates a double through key frames; it ends at the value of its latest key frame.
    /// </summary>
    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        private readonly DoubleKeyFrameCollection keyFrames = new DoubleKeyFrameCollection();

        public DoubleKeyFrameCollection KeyFrames
        {
            get { return this.keyFrames; }
        }
    }

    /// <summary>
    /// A value at a time.
    /// </summary>
    public abstract class DoubleKeyFrame : DependencyObject
    {
        public double Value { get; set; }

        public KeyTime KeyTime { get; set; }
    }

    /// <summary>
    /// A key frame reached through an easing function.
    /// </summary>
    public class EasingDoubleKeyFrame : DoubleKeyFrame
    {
        public EasingFunctionBase EasingFunction { get; set; }
    }

    /// <summary>
    /// The time of a key frame.
    /// </summary>
    public struct KeyTime
    {
        public TimeSpan TimeSpan { get; private set; }

        public static KeyTime FromTimeSpan(TimeSpan timeSpan)
        {
            KeyTime keyTime = new KeyTime();
            keyTime.TimeSpan = timeSpan;
            return keyTime;
        }
    }

    /// <summary>
    /// Which end of an easing function eases.
    /// </summary>
    public enum EasingMode
    {
        EaseOut,
    }

    /// <summary>
    /// Base of the easing functions (kept, not played: no time passes here).
    /// </summary>
    public abstract class EasingFunctionBase : DependencyObject
    {
        public EasingMode EasingMode { get; set; }
    }

    /// <summary>
    /// Eases by the square of the time.
    /// </summary>
    public class QuadraticEase : EasingFunctionBase
    {
    }
}
