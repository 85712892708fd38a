/*
 * Holds one wave of a level: a background name, a gold reward, enemy cards, widgets and a
 * handicap. These come either from the argument-checking constructor or from JSON deserialization.
 * The parameterless constructor and the OnJsonDeserialize callback both run InitializeEmpty. It
 * replaces a null background and null collections with empty ones, and removes invalid enemies and
 * widgets with a logged error. IsValid then requires a non-negative gold reward and at least one
 * enemy, so a wave whose enemies were all missing or filtered out stays invalid.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Tools;
using UnityEngine;

namespace WelriTra.Data
{
    public class Wave : IJsonDeserializeCallback
    {
        public Wave()
        {
            InitializeEmpty();
        }

        /// <summary>
        /// Copies both sequences into read-only arrays, so later changes to the caller's sequences
        /// don't reach the wave. Null or invalid entries are not filtered here, unlike in
        /// InitializeEmpty.
        /// </summary>
        public Wave(string background, int goldReward, System.Collections.Generic.IEnumerable<CardInstance> cardInstances, System.Collections.Generic.IEnumerable<WidgetInstance> widgetInstances,float handicap = 0)
        {
            if (background == null)
            {
                throw new ArgumentNullException("background");
            }
            if (cardInstances == null)
            {
                throw new ArgumentNullException("cardInstances");
            }
            if (widgetInstances == null)
            {
                throw new ArgumentNullException("widgetInstances");
            }

            Background = background;
            GoldReward = goldReward;
            Enemies = Array.AsReadOnly(cardInstances.ToArray());
            Widgets = Array.AsReadOnly(widgetInstances.ToArray());
            Handicap = handicap;
        }

        [JsonSerializableOptional]
        public string Background
        {
            get;
            private set;
        }

        [JsonSerializableOptional]
        public int GoldReward
        {
            get;
            private set;
        }

        [JsonSerializable]
        public ReadOnlyCollection<CardInstance> Enemies
        {
            get;
            set;
        }

        [JsonSerializableOptional]
        public ReadOnlyCollection<WidgetInstance> Widgets
        {
            get;
            set;
        }

        [JsonSerializableOptional]
        public float Handicap
        {
            get;
            private set;
        }

        public bool IsValid
        {
            get
            {
                return GoldReward >= 0 &&
                       this.Enemies != null &&
                       this.Enemies.Count > 0 &&
                       this.Enemies.All(e => e != null && e.IsValid) &&
                       this.Widgets != null &&
                       this.Widgets.All(w => w != null && w.IsValid);
            }
        }

        void IJsonDeserializeCallback.OnJsonDeserialize()
        {
            this.InitializeEmpty();
        }

        private void InitializeEmpty()
        {
            if (this.Background == null)
            {
                this.Background = string.Empty;
            }

            // An empty but non-null enemy list is kept as it is; only a null one is replaced.
            if (this.Enemies == null || this.Enemies.Count == 0)
            {
                if (this.Enemies == null)
                {
                    this.Enemies = Array.AsReadOnly(new CardInstance[0]);
                }
            }
            else if (this.Enemies.Any(e => (e == null || !e.IsValid)))
            {
                Debug.LogError("Wave has some invalid enemies");

                this.Enemies = Array.AsReadOnly(this.Enemies.Where(e => (e != null && e.IsValid)).ToArray());
            }

            if (this.Widgets == null)
            {
                this.Widgets = Array.AsReadOnly(new WidgetInstance[0]);
            }
            else if (this.Widgets.Any(w => (w == null || !w.IsValid)))
            {
                Debug.LogError("Wave has some invalid widgets");
                this.Widgets = Array.AsReadOnly(this.Widgets.Where(w => (w != null && w.IsValid)).ToArray());
            }
        }

        /// <summary>
        /// Sets the background with no null check, so a null passed here is not turned into an
        /// empty string.
        /// </summary>
        public void SetBackground(string backgroundName)
        {
            this.Background = backgroundName;
        }
    }
}
