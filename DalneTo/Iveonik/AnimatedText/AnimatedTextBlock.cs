/*
 * Slides a WPF TextBlock back and forth across a container element by animating the X offset of
 * its render transform. Each instance gets a generated name, and the animation targets the block
 * by that name. The container must be set, through the constructor or ContainerForAnimatedText,
 * before StartTextAnimations runs, because its width sets the distance and the storyboard begins
 * on it.
 */
using System;
using System.Windows.Controls;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Iveonik.AnimatedText
{
    public class AnimatedTextBlock : TextBlock
    {
        static long _textBlockNumber;
        protected FrameworkElement _containerForTextBlock; // container where animation text will displayed
        private TimeSpan _duration;
        private int _frameRate;
        Storyboard storyBoardWordMove;
        DoubleAnimation MoveAnimation;

        public AnimatedTextBlock()
        {
           
            // The shared counter is incremented atomically, so instances created on different
            // threads still get different names, such as TB1 and TB2.
            Name = "TB" + Math.Abs(Interlocked.Increment(ref _textBlockNumber));
        }

        public AnimatedTextBlock(FrameworkElement ContainerForTextBlock)
            : this()
        {
            _containerForTextBlock = ContainerForTextBlock;

        }
        /// <summary>
        /// Start word move animation
        /// </summary>
        public void StartTextAnimations()
        {

            // A new storyboard is built on each start and kept in this field, so Stop only acts
            // once a start has happened.
            storyBoardWordMove = new Storyboard();
            if (FrameRate > 0) // no frame rate set: the default one
                storyBoardWordMove.SetValue(Timeline.DesiredFrameRateProperty, FrameRate);
            AddTranslateAnimation(storyBoardWordMove);
             storyBoardWordMove.Begin(_containerForTextBlock);

        }

        /// <summary>
        /// Add animation to specific story board
        /// </summary>
        protected void AddTranslateAnimation(Storyboard storyBoardLocation)
        {
            // A fresh TranslateTransform is needed so the path set below resolves to an X
            // property.
            RenderTransform = new TranslateTransform();
            MoveAnimation = new DoubleAnimation();
            MoveAnimation.From = 1;
            // The width is read once at start, so later resizing does not change the distance.
            // With a 400-wide container, X runs from 1 to 400 in 3 seconds, easing in over the
            // first half, then back, for a 6-second cycle.
            MoveAnimation.To = _containerForTextBlock.ActualWidth;

            MoveAnimation.AccelerationRatio = 0.5;
            MoveAnimation.AutoReverse = true;
            MoveAnimation.Duration = new Duration(TimeSpan.FromSeconds(3));
            Storyboard.SetTargetName(MoveAnimation, Name);
            // This builds the path RenderTransform.X from the property's name.
            Storyboard.SetTargetProperty(MoveAnimation, new PropertyPath(UIElement.RenderTransformProperty + ".X"));
            storyBoardLocation.RepeatBehavior = RepeatBehavior.Forever;
            storyBoardLocation.Children.Add(MoveAnimation);
        }

        #region Public Properties
        public FrameworkElement ContainerForAnimatedText
        {
            get
            {
                return _containerForTextBlock;
            }
            set
            {
                _containerForTextBlock = value;
            }
        }

        /// <summary>
        /// Animation duration
        /// </summary>
        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                _duration = value;
            }
        }

        /// <summary>
        /// Animation frame rate
        /// </summary>
        public int FrameRate
        {
            get
            {
                return _frameRate;
            }
            set
            {
                // Negative values are ignored, so zero is the lowest stored rate.
                if (value >= 0)
                    _frameRate = value;
            }
        }

        #endregion
        public void Stop()
        {
            if (storyBoardWordMove != null)
                RenderTransform.BeginAnimation(TranslateTransform.XProperty, null);

        }
    }
}
