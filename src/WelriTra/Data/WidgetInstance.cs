/*
 * Describes one widget placed in a wave, read from JSON: a prefab name, position, size, rotation
 * and optional movement data. IsValid needs only a non-empty prefab name. After deserialization a
 * zero Size becomes Vector2.one, and the other values stay as read.
 */
using Tools;
using UnityEngine;

namespace WelriTra.Data
{
    public class WidgetInstance : IJsonDeserializeCallback
    {
        public WidgetInstance()
        {
        }

        [JsonSerializable("prefab")]
        public string PrefabName
        {
            get;
            private set;
        }

        [JsonSerializable]
        public Vector2 Position
        {
            get;
            private set;
        }

        [JsonSerializable]
        public Vector2 Size
        {
            get;
            private set;
        }

        [JsonSerializable]
        public float Rotation
        {
            get;
            private set;
        }

        [JsonSerializableOptional]
        public WidgetMovementData Movement
        {
            get;
            private set;
        }

        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(this.PrefabName);
            }
        }

        void IJsonDeserializeCallback.OnJsonDeserialize()
        {
            // Only a size of exactly (0, 0) is replaced; a size with one zero component, such as
            // (0, 2), is kept.
            if (this.Size == Vector2.zero)
            {
                this.Size = Vector2.one;
            }
        }
    }
}
