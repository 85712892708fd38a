/*
 * Identifies one card the player owns by an instance id and the card level it is at, plus a
 * blockchain flag. Equality, hashing and the == and != operators all compare only InstanceId, so
 * two objects with the same id but different level or flag count as the same card. Instances come
 * from JSON, from Create with positive ids, or from CreateTemporary, which hands out negative ids
 * that can't collide with positive ones.
 */
using System;
using System.Collections.Generic;
using WelriTra.Data;
using Tools;
using UnityEngine;

namespace WelriTra.Data
{
    public class PlayerCardLevel : IEquatable<PlayerCardLevel>
    {
        #region Members

        /// <summary>
        /// Shared by all instances and decremented before each use, so temporary ids run -1, -2, -3
        /// and so on.
        /// </summary>
        private static int _temporaryIdCounter;

        #endregion Members

        #region Properties

        public PlayerCardLevel() {} //required to deserialize

        [JsonSerializable("id")]
        public int InstanceId { get; private set; }

        [JsonSerializable("cardLevel")]
        public int LevelUnid { get; private set; }

        [JsonSerializableOptional("blockchain")]
        public bool IsBlockchainOwned { get; private set; }

        public bool IsValid
        {
            get
            {
                // Zero is the unset id; negative temporary ids still count as valid, but the level
                // id must be positive.
                return InstanceId != 0 && LevelUnid > 0;
            }
        }

        public CardLevel CardLevel
        {
            get
            {
                // Looked up again on every read; nothing is cached here.
                return ServerConnection.FindCardLevel(this);
            }
        }

        #endregion Properties
        
        #region Methods

        public void MakeBlockchainOwned()
        {
            IsBlockchainOwned = true;
        }

        public override string ToString()
        {
            string cardLevelStr = LevelUnid.ToString();
            // Example: id 12 at level 5 gives "$12/5bc" when blockchain owned and "$12/5"
            // otherwise.
            return "$" + InstanceId + "/" + (IsBlockchainOwned ? cardLevelStr + "bc" : cardLevelStr);
        }

        #endregion Methods
        #region IEquatable<PlayerCardLevel> implementation
        public bool Equals (PlayerCardLevel other)
        {
            return other != null && InstanceId == other.InstanceId;
        }

        #endregion
        #region Object methods
        public override bool Equals (object obj)
        {
            return Equals(obj as PlayerCardLevel);
        }

        public override int GetHashCode ()
        {
            // Matches Equals, which also uses only InstanceId.
            return InstanceId;
        }

        public static bool operator == (PlayerCardLevel left, PlayerCardLevel right)
        {
            // Casting to object makes these null tests reference checks instead of calls back into
            // this operator.
            bool isLeftNull = (object)left == null;
            bool isRightNull = (object)right == null;

            return (isLeftNull && isRightNull) || (!isLeftNull && !isRightNull && left.InstanceId == right.InstanceId);
        }

        public static bool operator != (PlayerCardLevel left, PlayerCardLevel right)
        {
            return !(left == right);
        }

        #endregion Object methods

        #region Static methods

        public static PlayerCardLevel CreateTemporary(int levelUnid, bool isBlockChain = false)
        {
            if (levelUnid <= 0)
            {
                throw new System.ArgumentException("levelUnid");
            }

            _temporaryIdCounter--;
            return new PlayerCardLevel() { InstanceId = _temporaryIdCounter, LevelUnid = levelUnid, IsBlockchainOwned = isBlockChain };
        }

        public static PlayerCardLevel Create(int instanceId, int levelUnid, bool isBlockChain = false)
        {
            // Real ids must be positive; zero stays the unset value and negatives are left to
            // temporary cards.
            if (instanceId <= 0)
            {
                throw new System.ArgumentException("instanceId");
            }

            if (levelUnid <= 0)
            {
                throw new System.ArgumentException("levelUnid");
            }

            return new PlayerCardLevel() { InstanceId = instanceId, LevelUnid = levelUnid, IsBlockchainOwned = isBlockChain };
        }

        public static PlayerCardLevel CreateFromJsonDict(Dictionary<string, object> jsonDict)
        {
            if (jsonDict == null || jsonDict.Count == 0)
            {
                return null;
            }

            PlayerCardLevel result = new PlayerCardLevel();
            JsonSerialization.DeserializeFlaggedProperties<PlayerCardLevel>(result, jsonDict, true);
            // The result isn't checked with IsValid, so a dictionary missing the id or level still
            // yields an object.
            return result;
        }

        #endregion Static methods
    }
}
