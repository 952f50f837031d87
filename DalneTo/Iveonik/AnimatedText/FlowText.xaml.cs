/*
 * Streams words across a canvas as animated text blocks, one step per timer tick. Add queues words
 * in a bounded queue and starts the timer. Each tick then creates a block while fewer than
 * MaxWordCount exist, recycles the oldest block with the next word once that count is reached, or
 * removes the oldest block when no words are waiting. Every block is registered by name in
 * AnimationContainer's name scope and is unregistered before it leaves. Pause wipes everything and
 * makes Add ignore words until Resume.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using System.Security;
using System.Windows.Resources;
using System.Windows.Media.Animation;

namespace Iveonik.AnimatedText
{
    public partial class FlowText : UserControl
    {
        /// <summary>
        /// Started by Add when words are pending, stopped by Clear or by TrimWordQueue once both
        /// queues are empty.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
        /// <summary>
        /// Live blocks with the oldest at the head; this order decides which block is recycled or
        /// deleted next.
        /// </summary>
        private Queue<AnimatedTextBlock> _textBlockQueue;
        /// <summary>
        /// Words not yet shown, capped at _wordQueueCapacity by TrimWordQueue.
        /// </summary>
        private Queue<string> _wordQueue;
        private uint _maxWordCount = 0;
        private TimeSpan _duration = TimeSpan.FromSeconds(1);
        private double _maxFontSize = 10;
        private double _minFontSize = 10;
        private System.Random _topRandom;
        private System.Random _fontSizeRandom;
        private Brush _foreground = Brushes.DimGray;
        private int _frameRate = 25;
        private int _wordQueueCapacity = 150;
        /// <summary>
        /// Set by Pause; while true, Add drops incoming words.
        /// </summary>
        private bool _stopped = false;

        public FlowText ()
        {
            InitializeComponent();
            // Gives the canvas its own name scope, so the names registered in
            // CreateAnimatedTextBlock and unregistered in Clear and DeleteTextBlock resolve there.
            NameScope.SetNameScope(AnimationContainer, new NameScope());
            _textBlockQueue = new Queue<AnimatedTextBlock>();
            _wordQueue = new Queue<string>();
            _topRandom = new System.Random();
            _fontSizeRandom = new System.Random();
            _timer = new System.Windows.Forms.Timer();
            _timer.Tick += new EventHandler(_timer_Tick);
        }

        public void Clear ()
        {
            _wordQueue.Clear();
            _wordQueue.TrimExcess();
            // Names are unregistered before the children are cleared, so the name scope keeps no
            // entries for removed blocks.
            foreach (AnimatedTextBlock textBlock in _textBlockQueue)
            {
                AnimationContainer.UnregisterName(textBlock.Name);
            }
            _textBlockQueue.Clear();
            _textBlockQueue.TrimExcess();
            AnimationContainer.Children.Clear();
            _timer.Stop();
        }

        public void Add (string words)
        {
            // Splitting on single spaces turns two adjacent spaces into an empty word, which is
            // queued like any other.
            Add(words.Split(' '));
            TrimWordQueue();
        }

        public void Add (IEnumerable<String> words)
        {
            if (!_stopped)
            {
                foreach (string word in words)
                {
                    _wordQueue.Enqueue(word);
                }

                if (_wordQueue.Count > 0)
                {
                    _timer.Start();
                }
            }

            // Runs even while paused: it drops words beyond capacity and stops the timer when
            // nothing is left.
            TrimWordQueue();
        }

        private void _timer_Tick(object Sender, EventArgs e)
        {
            AnimatedTextBlock textBlock = null;
            // With no words pending, one block is removed per tick, oldest first, until the canvas
            // is empty.
            if (_wordQueue.Count == 0 && _textBlockQueue.Count > 0)
            {
                textBlock = _textBlockQueue.Peek();
                DeleteTextBlock(textBlock);
            }
            else if (_textBlockQueue.Count > 0 && _textBlockQueue.Count >= MaxWordCount)
            {
                // At the limit, the head block is reused: with blocks A, B, C and a limit of 3, A
                // takes the next word and the order becomes B, C, A. Only its Text is reassigned
                // here.
                textBlock = _textBlockQueue.Peek();
                if (_wordQueue.Count > 0)
                {
                    textBlock.Text = _wordQueue.Dequeue();
                    _wordQueue.TrimExcess();
                    _textBlockQueue.Dequeue();
                    _textBlockQueue.Enqueue(textBlock);
                }
                else
                {
                    DeleteTextBlock(textBlock);
                }
            }
            else
            {
                // Below the limit, each tick adds one new block for the next word.
                if (_wordQueue.Count > 0)
                {
                    _textBlockQueue.Enqueue(CreateAnimatedTextBlock(_wordQueue.Dequeue()));
                    _wordQueue.TrimExcess();
                }
            }
        }

        /// <summary>
        /// Dequeues the head of _textBlockQueue whatever block is passed, so callers pass the block
        /// they got from Peek. The argument is used only to unregister its name and detach it from
        /// the canvas.
        /// </summary>
        private void DeleteTextBlock (AnimatedTextBlock textBlock)
        {
            if (textBlock != null)
            {
                _textBlockQueue.Dequeue();
                _textBlockQueue.TrimExcess();
                AnimationContainer.UnregisterName(textBlock.Name);
                AnimationContainer.Children.Remove(textBlock);
                textBlock = null;
            }
        }

        private AnimatedTextBlock CreateAnimatedTextBlock(string word)
        {
            AnimatedTextBlock textBlock = new AnimatedTextBlock();
            AnimationContainer.RegisterName(textBlock.Name, textBlock);
            AnimationContainer.Children.Add(textBlock);
            if (AnimationContainer != null)
            {
                Canvas.SetLeft(textBlock, 1);
                // Random top in [0, ActualHeight) shifted up by 20. A 200-pixel canvas gives -20
                // to 179, and a canvas not yet laid out gives -20.
                Canvas.SetTop(textBlock, _topRandom.Next(0, (int)AnimationContainer.ActualHeight) - 20);
            }
            textBlock.Text = word;
            // Lifetime scales with the limit: a Duration of 1 s and a MaxWordCount of 10 give a 10
            // s animation.
            textBlock.Duration = TimeSpan.FromSeconds(Duration.TotalSeconds * MaxWordCount);
            textBlock.FrameRate = FrameRate;
            textBlock.ContainerForAnimatedText = AnimationContainer;
            // Bounds are truncated to int, and the upper one is exclusive. The defaults 10 and 10
            // give 10, and a minimum above the maximum makes Random.Next throw.
            textBlock.FontSize = _fontSizeRandom.Next((int)MinFontSize, (int)MaxFontSize);
            // Brush, size, frame rate and duration are set only at creation, so later property
            // changes affect new blocks, not recycled ones.
            textBlock.Foreground = TextColor;
            textBlock.StartTextAnimations();
            return textBlock;
        }

        private void TrimWordQueue ()
        {
            // Drops the oldest words first: 160 pending words lose the first 10.
            while (_wordQueue.Count > _wordQueueCapacity)
            {
                _wordQueue.Dequeue();
            }
            _wordQueue.TrimExcess();

            if (_wordQueue.Count == 0 && _textBlockQueue.Count == 0)
            {
                _timer.Stop();
            }
        }

        public void Pause ()
        {
            _stopped = true;
            Clear();
        }

        /// <summary>
        /// Only lifts the flag; what Pause cleared stays gone, and display restarts with the next
        /// Add.
        /// </summary>
        public void Resume ()
        {
            _stopped = false;
        }

        #region Properties

        #region Duration

        public TimeSpan Duration
        {
            get
            {
                return _duration;
            }
            set
            {
                // Negative values are ignored without error.
                if (value.TotalMilliseconds >= 0)
                {
                    _duration = value;
                }
            }
        }

        #endregion

        #region MaxWordCount

        public uint MaxWordCount
        {
            get
            {
                return _maxWordCount;
            }
            set
            {
                if (value >= 0)
                {
                    _maxWordCount = value;
                }
            }
        }

        #endregion

        #region MaxFontSize

        public double MaxFontSize
        {
            get
            {
                return _maxFontSize;
            }
            set
            {
                // Negative sizes are ignored; fractions are lost when the size is cast to int at
                // block creation.
                if (value >= 0)
                {
                    _maxFontSize = value;
                }
            }
        }

        #endregion

        #region MinFontSize

        public double MinFontSize
        {
            get
            {
                return _minFontSize;
            }
            set
            {
                // Same rule as MaxFontSize; it must not exceed MaxFontSize when a block is
                // created.
                if (value >= 0)
                {
                    _minFontSize = value;
                }
            }
        }

        #endregion

        #region TextColor

        public Brush TextColor
        {
            get
            {
                return _foreground;
            }
            set
            {
                _foreground = value;
            }
        }

        #endregion

        #region FrameRate

        public int FrameRate
        {
            get
            {
                return _frameRate;
            }
            set
            {
                // Negative rates are ignored; the value is copied into each block as it is
                // created.
                if (value >= 0)
                {
                    _frameRate = value;
                }
            }
        }

        #endregion

        #endregion

    }

}
