using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Firebase.Database.Query;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace SomeoneLikeMe
{
    public class Like : PropChangedNotifiableBase
    {
        private static Timer tmrUserIdle;

        public static readonly double MinimumLikeInterest = 0.3;
        public static readonly double MaximumLikeInterest = 1d;
        private readonly int UserIdleMilSec = 1000;
        public static readonly int MinimumLikePower = 12;
        public static readonly int MaximumLikePower = 180;
        #region Properties


        private string _Name;

        public string Name
        {
            get { return _Name; }
            set
            {
                if (value != _Name)
                {
                    SetProperty(ref _Name, value);

                    // Only instances of Like(s) there were created locally in this device, including instances of Like that are contained in Instances (MyLikesList) will be pače Firebase!
                    // (Otherwise an infinite loop of updates all over databse for all users will re-happen once a field in the Db is updated!
                    if (IsMyLike && MainPage.IsPostUIBindingContextSet)
                    {
                        // Only likes owned by this device and changed after the UI binding context
                        // is set are queued. Likes loaded from the database for other users never
                        // write back, which avoids an endless update loop between clients.
                        if (!qInstances2Update.Contains(this))
                            qInstances2Update.Enqueue(this);
                        // Restarts the one-second idle wait on every change, so saving is deferred
                        // while the user keeps editing.
                        tmrUserIdle.Change(UserIdleMilSec, -1);
                    }
                }
            }
        }

        /// <summary>
        /// Integer division: 180 / 2 gives a starting power of 90.
        /// </summary>
        private int _Power = MaximumLikePower / 2;

        public int Power
        {
            get { return _Power; }
            set
            {
                if (value != this._Power)
                {
                    // An exception thrown by SetProperty, the guard or the queue code is swallowed
                    // here, so a failed update can leave the value changed with no write queued.
                    try
                    {
                        SetProperty(ref _Power, value);
                        LikeRatingEffectingParameterChanged?.Invoke(this, RatingEffectingParameters.Power);

                        // Only instances of Like(s) there were created locally in this device, including instances of Like that are contained in Instances (MyLikesList) will be pače Firebase!
                        // (Otherwise an infinite loop of updates all over databse for all users will re-happen once a field in the Db is updated!
                        if (IsMyLike && MainPage.IsPostUIBindingContextSet)
                        {
                            if (!qInstances2Update.Contains(this))
                                qInstances2Update.Enqueue(this);
                            tmrUserIdle.Change(UserIdleMilSec, -1);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// The relative fractions are excluded from JSON and are never written to the database.
        /// </summary>
        [JsonIgnore]
        public double RelativeToOtherLikesFracInterest { get; set; }

        [JsonIgnore]
        public double RelativeToOtherLikesFracFocused { get; set; }

        private double _RelativeToOtherLikesFracPower;

        [JsonIgnore]
        public double RelativeToOtherLikesFracPower
        {
            get { return _RelativeToOtherLikesFracPower; }
            set => SetProperty(ref _RelativeToOtherLikesFracPower, value);
        }


        /// <summary>
        /// Evaluates to (0.3 + 1) / 2 = 0.65 as the starting interest, half way between the two.
        /// </summary>
        private double _Interest = (MinimumLikeInterest + MaximumLikeInterest) / 2d;

        public double Interest
        {
            get { return _Interest; }
            set
            {
                if (value != this._Interest)
                {
                    SetProperty(ref _Interest, value);

                    // Only instances of Like(s) there were created locally in this device, including instances of Like that are contained in Instances (MyLikesList) will be pače Firebase!
                    // (Otherwise an infinite loop of updates all over databse for all users will re-happen once a field in the Db is updated!
                    if (IsMyLike && MainPage.IsPostUIBindingContextSet)
                    {
                        if (!qInstances2Update.Contains(this))
                            qInstances2Update.Enqueue(this);
                        tmrUserIdle.Change(UserIdleMilSec, -1);
                    }
                }
            }
        }


        /// <summary>
        /// IsMyLike is excluded from JSON, so ownership is decided locally and is never stored in
        /// or read from the database.
        /// </summary>
        [JsonIgnore]
        private bool _IsMyLike;

        [JsonIgnore]
        public bool IsMyLike
        {
            get { return _IsMyLike; }
            set { SetProperty(ref _IsMyLike, value); }
        }


        private string _OffsetFromCenterXY = "0,0";

        public string OffsetFromCenterXY
        {
            get { return _OffsetFromCenterXY; }
            set
            {
                if (value != this._OffsetFromCenterXY)
                {
                    SetProperty(ref _OffsetFromCenterXY, value);

                    // Only instances of Like(s) there were created locally in this device, including instances of Like that are contained in Instances (MyLikesList) will be pače Firebase!
                    // (Otherwise an infinite loop of updates all over databse for all users will re-happen once a field in the Db is updated!
                    if (IsMyLike && MainPage.IsPostUIBindingContextSet)
                    {
                        if (!qInstances2Update.Contains(this))
                            qInstances2Update.Enqueue(this);
                        tmrUserIdle.Change(UserIdleMilSec, -1);
                    }
                }
            }
        }

        private double _TagBreakWidth = -1;

        public double TagBreakWidth
        {
            get { return _TagBreakWidth; }
            set
            {
                // A width of 0 is ignored and the previous value is kept; -1 is the initial value
                // before any width is assigned.
                if (value != this._TagBreakWidth && value != 0)
                {
                    SetProperty(ref _TagBreakWidth, value);

                    // Only instances of Like(s) there were created locally in this device, including instances of Like that are contained in Instances (MyLikesList) will be pače Firebase!
                    // (Otherwise an infinite loop of updates all over databse for all users will re-happen once a field in the Db is updated!
                    if (IsMyLike && MainPage.IsPostUIBindingContextSet)
                    {
                        if (!qInstances2Update.Contains(this))
                            qInstances2Update.Enqueue(this);
                        tmrUserIdle.Change(UserIdleMilSec, -1);
                    }
                }
            }
        }

        private double _TagLinesSpacing = 1;

        public double TagLinesSpacing
        {
            get { return _TagLinesSpacing; }
            set
            {
                if (value != this._TagLinesSpacing)
                {
                    SetProperty(ref _TagLinesSpacing, value);

                    // Only instances of Like(s) there were created locally in this device, including instances of Like that are contained in Instances (MyLikesList) will be pače Firebase!
                    // (Otherwise an infinite loop of updates all over databse for all users will re-happen once a field in the Db is updated!
                    if (IsMyLike && MainPage.IsPostUIBindingContextSet)
                    {
                        if (!qInstances2Update.Contains(this))
                            qInstances2Update.Enqueue(this);
                        tmrUserIdle.Change(UserIdleMilSec, -1);
                    }
                }
            }
        }

        private TagLinebreakAndTextAlignments _TagLinebreakAndTextAlignment;

        public TagLinebreakAndTextAlignments TagLinebreakAndTextAlignment
        {
            get { return _TagLinebreakAndTextAlignment; }
            set
            {
                if (value != _TagLinebreakAndTextAlignment)
                {
                    SetProperty(ref _TagLinebreakAndTextAlignment, value);

                    // Only instances of Like(s) there were created locally in this device, including instances of Like that are contained in Instances (MyLikesList) will be pače Firebase!
                    // (Otherwise an infinite loop of updates all over databse for all users will re-happen once a field in the Db is updated!
                    if (IsMyLike && MainPage.IsPostUIBindingContextSet)
                    {
                        if (!qInstances2Update.Contains(this))
                            qInstances2Update.Enqueue(this);
                        tmrUserIdle.Change(UserIdleMilSec, -1);
                    }
                }
            }
        }


        #region Commands

        public ICommand LikeDesignTagLinebreakAndTextAlignmentCommand { get; set; }

        #endregion Commands


        private string _Description;

        [JsonIgnore]
        public string Description
        {
            get { return this._Description; }
            set
            {
                if (value != this._Description)
                {
                    SetProperty(ref _Description, value);

                    // Only instances of Like(s) there were created locally in this device, including instances of Like that are contained in Instances (MyLikesList) will be pače Firebase!
                    // (Otherwise an infinite loop of updates all over databse for all users will re-happen once a field in the Db is updated!
                    if (IsMyLike && MainPage.IsPostUIBindingContextSet)
                    {
                        if (!qInstances2Update.Contains(this))
                            qInstances2Update.Enqueue(this);
                        tmrUserIdle.Change(UserIdleMilSec, -1);
                    }
                }
            }
        }

        #endregion Properties

        #region Ctor

        public Like()
        {
            DoCtorActions();
        }

        public Like(string name)
        {
            // Sets the field directly so building a Like from a name raises no notification and
            // queues no write.
            _Name = name;
            DoCtorActions();
        }

        private void DoCtorActions()
        {
            // The first Like constructed creates the static timer; later instances reuse it.
            if (tmrUserIdle == null)
                InitTmrUserIdle();

            // The command parameter must be the integer text of an enum member, for example "2";
            // non-numeric text makes int.Parse throw FormatException, and a null parameter throws
            // before parsing.
            LikeDesignTagLinebreakAndTextAlignmentCommand = new Command(param => { TagLinebreakAndTextAlignment = (TagLinebreakAndTextAlignments)int.Parse(param.ToString()); });
        }

        private void InitTmrUserIdle()
        {
            // One shared timer serves every Like and works as an idle debounce: each qualifying
            // setter pushes its due time back to UserIdleMilSec with period -1, so the callback
            // fires once, only after a full second with no further edits by the user. The callback
            // runs on a thread-pool thread, not the UI thread.
            tmrUserIdle = new Timer((s) =>
            {
                // Any exception while draining stops the loop, leaving the remaining Likes in the
                // queue until the next edit re-arms the timer.
                try
                {
                    // Disables the timer until the next edit re-arms it, so it never fires again
                    // on an empty queue; an edit queued while draining re-arms it after this.
                    tmrUserIdle.Change(-1, -1);

                    // Drains every queued Like in one pass, so a burst of edits across several
                    // likes becomes one write per like rather than one per keystroke.
                    while (qInstances2Update.TryDequeue(out Like l))
                    {
                        // Fire and forget telling the firebase
                        Task.Factory.StartNew(async () => { await FirebaseDBHelper.Instance.UpdateLike(l.FirebaseDbKey, l); });
                    }
                }
                catch (Exception exx)
                {
                }
            }, null, -1, -1);
        }

        /// <summary>
        /// Copies into this instance through backing fields, so most copies raise no change
        /// notification and queue no write. TagLinesSpacing and FirebaseDbKey go through their
        /// setters, so they can queue this Like when IsMyLike is set and binding is done. Returns
        /// this, not a new object.
        /// </summary>
        public Like CreateClone(Like like, string dbkey)
        {
            try
            {
                _Name = like.Name;
                _Interest = like.Interest;
                _Power = like.Power;
                _OffsetFromCenterXY = like.OffsetFromCenterXY;
                _TagLinebreakAndTextAlignment = like.TagLinebreakAndTextAlignment;
                _TagBreakWidth = like.TagBreakWidth;
                TagLinesSpacing = like.TagLinesSpacing;
                _Description = like.Description;
                FirebaseDbKey = dbkey;
                return this;
            }
            catch (Exception ex)
            {
            }

            return null;
        }

        /// <summary>
        /// Static, so pending writes are shared across all instances; concurrent, as the setters
        /// run on the main thread and the timer drains it on another. A Like appears at most once
        /// because every setter checks Contains before Enqueue, and the writer sends the object's
        /// current state, not a snapshot from enqueue time.
        /// </summary>
        private static ConcurrentQueue<Like> qInstances2Update = new ConcurrentQueue<Like>();

        #endregion Ctor

        public string FirebaseDbKey
        {
            get
            {
                return _FirebaseDbKey;
            }

            set
            {
                // Unlike the other setters, this one has no equality check, so assigning the same
                // key still queues a write when the guard below holds.
                SetProperty(ref _FirebaseDbKey, value);

                // Only instances of Like(s) there were created locally in this device, including instances of Like that are contained in Instances (MyLikesList) will be pače Firebase!
                // (Otherwise an infinite loop of updates all over databse for all users will re-happen once a field in the Db is updated!
                if (IsMyLike && MainPage.IsPostUIBindingContextSet)
                {
                    if (!qInstances2Update.Contains(this))
                        qInstances2Update.Enqueue(this);
                    tmrUserIdle.Change(UserIdleMilSec, -1);
                }
            }
        }

        private string _FirebaseDbKey;



        public event EventHandler<RatingEffectingParameters> LikeRatingEffectingParameterChanged;
    }
}
