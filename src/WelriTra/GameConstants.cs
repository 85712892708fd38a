/*
 * Holds the game's tunable settings as a ScriptableObject asset edited in the Unity inspector:
 * feature toggles, projectile physics, bomb, enemy scaling, obstacle, cannon and spell values,
 * alongside scene name constants. Most serialized fields are private and are read through
 * getter-only properties, while the Application toggles are public fields and Publisher also has a
 * setter. GameVersion and ClientVersion are static, yet they reach the _gameVersion field of the
 * instance held by GameSettings.GameConstants, so that instance must be assigned before either is
 * used. ParseVersion turns a version string into the float that ClientVersion returns.
 */
using System;
using UnityEngine;

namespace WelriTra
{
    [Serializable]
    public class GameConstants : ScriptableObject
    {
        [Header("Application")]
        [SerializeField]
        public bool _enableMultiplayer;

        [SerializeField]
        public bool _enableElementalBonuses;

        [SerializeField]
        public bool _enableTutorial = true;

        [SerializeField]
        public bool _useNewSpeedSystem = true;

        /// <summary>
        /// No property in this class exposes this toggle, so code reaches it only through the
        /// public field.
        /// </summary>
        [SerializeField]
        public bool _enableOptim = true;

        /// <summary>
        /// Unlike the other settings, this one can be replaced from code through the Publisher
        /// property's setter.
        /// </summary>
        [SerializeField]
        private Publisher _publisher;

        /// <summary>
        /// There is no instance property for this field; it is read and written only through the
        /// static GameVersion property, which goes through GameSettings.GameConstants rather than
        /// through whichever asset holds the reference.
        /// </summary>
        [SerializeField]
        private string _gameVersion;

        [Header("Projectiles")]
        [SerializeField]
        private int _maxTeamSpeed = 6;

        /// <summary>
        /// Inspector values replace these defaults on the asset, so the array length seen at run
        /// time depends on the asset, and any indexing by team speed must stay within it.
        /// </summary>
        [SerializeField, Tooltip("Initial speed for player projectiles, index of the array is the overall Team speed")]
        private float[] _playerProjectileSpeeds = { 800, 890, 1000, 1150, 1350 };

        /// <summary>
        /// Per the tooltip, the index is team speed minus the speed array's length: with the five
        /// default speeds, team speed 5 reads 0.18 and team speed 6 reads 0.45, which matches the
        /// default _maxTeamSpeed of 6.
        /// </summary>
        [SerializeField, Tooltip("Delay before enabling drag on player projectiles, index of the array is the overall Team speed minus the size of the speed array")]
        private float[] _playerProjectileDragDelays = { 0.18f, 0.45f };

        [SerializeField, Tooltip("Offset from cannon center when shooting a player projectile")]
        private float _playerProjectileStartOffset = 20f;

        [SerializeField, Tooltip("Whether or not player's projectiles leave a bonus on disapearing")]
        private bool _playerProjectileLeaveBonus;

        [SerializeField, Tooltip("Whether or not player's projectiles can inflict damage on the same enemy just once")]
        private bool _playerProjectileHitEnemiesOnce = true;

        [SerializeField, Tooltip("Initial speed for enemy projectiles")]
        private float _enemyProjectileSpeed = 900f;

        [SerializeField, Tooltip("Acceleration force applied to enemy projectiles")]
        private float _enemyProjectileAccelerationForce = 50000f;

        [SerializeField, Tooltip("Speed threshold under which projectiles freeze")]
        private float _projectileMinSpeed = 10f;

        [SerializeField, Tooltip("Speed threshold under which projectiles increase their drag based the drag factor")]
        private float _projectileSlowDownTreshold = 0;

        [SerializeField, Tooltip("Drag factor applied on projectiles when their speed is below the slow down threshold")]
        private float _projectileDragFactor = 3f;

        [SerializeField, Tooltip("Size of the explosion that occurs when a projectile self destroy")]
        private float _projectileEnfOfLifeExplosionSize = 15;

        [Header("Bonuses")]
        [SerializeField, Tooltip("Force applied to push back enemies affected by a bomb explosion")]
        private float _bombPushBackForce = 50000f;

        [SerializeField, Tooltip("Defines how large the explosion will be")]
        private float _bombExplosionSize = 500f;

        [Header("Enemies")]
        [SerializeField, Tooltip("Enemy scale when they are the smallest, which is when they have zero health")]
        private float _enemyMinScale = 10;

        [SerializeField, Tooltip("Dampening applied to health when computing enemy scale")]
        private float _enemyScaleDampening = 0.75f;

        /// <summary>
        /// Worked through the tooltip's formula with the defaults: health 16 gives 16^0.75 = 8, so
        /// scale = 10 + 10 x 8 = 90, and with the 0.1 mass ratio below, a mass of 9.
        /// </summary>
        [SerializeField, Tooltip("Growth of enemy scale: scale = min_scale + growth x health ^ dampening")]
        private float _enemyScaleGrowth = 10f;

        [SerializeField, Tooltip("Enemy mass = scale x ratio (this value)")]
        private float _enemyScaleToMassRatio = 0.1f;

        [SerializeField, Tooltip("Percentage of health lost (0 to 1) when hit by another enemy")]
        private float _enemyHitEnemyHealthLoss = 0f;

        /// <summary>
        /// Monument reads this for Damage and BreakableDamage obstacles as CeilToInt(MaxHealth x
        /// proportion): a target with 11 max health takes ceil(2.2) = 3.
        /// </summary>
        [Header("Obstacles"),
        SerializeField, Percentage, Tooltip("Percentage of initial health substracted when hitting an damage obstacle. The calculated value will be rounded up,so if a card has 6 health, the obstacle will deal 2 damage.")]
        private float _obstacleDamageProportion = 0.2f;

        /// <summary>
        /// Monument deals this fixed amount for Spikes, BreakableSpikes and BushSpikes obstacles in
        /// place of the proportion above.
        /// </summary>
        [SerializeField, Tooltip("The amount of fixed damage dealt by obstacle with spikes. It overides the above amount.")]
        private int _spikesDamage = 5;

        /// <summary>
        /// Monument passes this to the projectile's AffectSpeed only when a player projectile hits
        /// a plain Breakable obstacle; the other breakable variants do not use it.
        /// </summary>
        [SerializeField, Percentage, Tooltip("Affects the velocity of the ball when breaking obstacles. 100% means same speed, 50% means half-speed, 0% means stopped")]
        private float _breakableBouceProportion = 0.2f;

        [Header("Character"),
        SerializeField, Tooltip("Each dead character reduces the team speed by this amount")]
        private int _deadCharactersSpeedPenalty = 1;

        [Header("Canon"),
        SerializeField, Tooltip("Defines how much the cannon can rotate (in degrees)")]
        private float _cannonAngleSpan = 165f;

        [Header("Spells"),
        SerializeField, Tooltip("Number of waves the spell effect should persist")]
        private int _strenghtSpellDuration = 3;

        [SerializeField, Tooltip("Number of waves the spell effect should persist in pvp mode")]
        private int _strenghtSpellDurationInfinity = 2;

        [Header("Spell animations"),
        SerializeField, Tooltip("The slowest speed used for spells particle animations")]
        private float _spellAnimMinSpeed = 250f;

        [SerializeField, Tooltip("The highest speed used for spells particle animations")]
        private float _spellAnimMaxSpeed = 625f;

        [SerializeField, Tooltip("The spells particle speed depends on the distance left to cover, the ramp lenght is the distance at which it will move at max speed")]
        private float _spellAnimRampLength = 300f;

        [SerializeField, Tooltip("Relative speed of the game during a slow motion sequence caused by spells animations")]
        private float _spellAnimSlowMotionSpeed = 0.04f;

        [SerializeField, Tooltip("Display size of spell animations particles")]
        private float _spellAnimParticleSize = 5f;

        public const string StartScene = "Start";

        public const string LoginScene = "Login";

        public const string MainScene = "Main";

        public const string PlayScene = "Play";

        /// <summary>
        /// Static readonly fixes only the array reference; any caller can still change its
        /// elements.
        /// </summary>
        public static readonly int[] LevelEditorDeck = new int[] { 732, 1305, 743, 527 };

        public bool EnableMultiplayer { get { return _enableMultiplayer; } }

        public bool EnableElementalBonuses { get { return _enableElementalBonuses; } }

        public bool EnableTutorial { get { return _enableTutorial; } }

        public bool UseNewSpeedSystem { get { return _useNewSpeedSystem; } }

        public Publisher Publisher { get { return _publisher; } set { _publisher = value; } }

        public int MaxTeamSpeed { get { return _maxTeamSpeed; } }

        public float[] PlayerProjectileSpeeds { get { return _playerProjectileSpeeds; } }

        public float[] PlayerProjectileDragDelays { get { return _playerProjectileDragDelays; } }

        public float PlayerProjectileStartOffset { get { return _playerProjectileStartOffset; } }

        public bool PlayerProjectileLeaveBonus { get { return _playerProjectileLeaveBonus; } }

        public bool PlayerProjectileHitEnemiesOnce { get { return _playerProjectileHitEnemiesOnce; } }

        public float EnemyProjectileSpeed { get { return _enemyProjectileSpeed; } }

        public float EnemyProjectileAccelerationForce { get { return _enemyProjectileAccelerationForce; } }

        public float ProjectileMinSpeed { get { return _projectileMinSpeed; } }

        public float ProjectileSlowDownTreshold { get { return _projectileSlowDownTreshold; } }

        public float ProjectileDragFactor { get { return _projectileDragFactor; } }

        public float ProjectileEnfOfLifeExplosionSize { get { return _projectileEnfOfLifeExplosionSize; } }

        public float BombPushBackForce { get { return _bombPushBackForce; } }

        public float BombExplosionSize { get { return _bombExplosionSize; } }

        public float EnemyMinScale { get { return _enemyMinScale; } }

        public float EnemyScaleDampening { get { return _enemyScaleDampening; } }

        public float EnemyScaleGrowth { get { return _enemyScaleGrowth; } }

        public float EnemyScaleToMassRatio { get { return _enemyScaleToMassRatio; } }

        public float EnemyHitEnemyHealthLoss { get { return _enemyHitEnemyHealthLoss; } }

        public float ObstacleDamageProportion { get { return _obstacleDamageProportion; } }

        public int SpikesDamage { get { return _spikesDamage; } }

        public float BreakableBouncePropotion { get { return _breakableBouceProportion; } }

        public int DeadCharactersSpeedPenalty { get { return _deadCharactersSpeedPenalty; } }

        public float CannonAngleSpan { get { return _cannonAngleSpan; } }

        public int StrenghtSpellDuration { get { return _strenghtSpellDuration; } }

        public int StrenghtSpellDurationInfinity { get { return _strenghtSpellDurationInfinity; } }

        public float SpellAnimMinSpeed { get { return _spellAnimMinSpeed; } }

        public float SpellAnimMaxSpeed { get { return _spellAnimMaxSpeed; } }

        public float SpellAnimRampLength { get { return _spellAnimRampLength; } }

        public float SpellAnimSlowMotionSpeed { get { return _spellAnimSlowMotionSpeed; } }

        public float SpellAnimParticleSize { get { return _spellAnimParticleSize; } }

        /// <summary>
        /// Reads and writes the field on the GameSettings.GameConstants instance, so access throws
        /// a NullReferenceException while that instance is not set.
        /// </summary>
        public static string GameVersion
        {
            get { return GameSettings.GameConstants._gameVersion; }
            set { GameSettings.GameConstants._gameVersion = value; }
        }

        /// <summary>
        /// Recomputed by parsing GameVersion on every read, so it follows GameVersion as soon as
        /// that is set.
        /// </summary>
        public static float ClientVersion
        {
            get { return ParseVersion(GameVersion); }
        }

        /// <summary>
        /// Returns a new array on each call, so callers can alter their copy without affecting
        /// later reads.
        /// </summary>
        public static int[] CrystallizeImageThresholds { get { return new int[] { 1, 6, 21, 51 }; } }

        /// <summary>
        /// Drops any suffix from the first 'b' or 'p' onward, then weighs the first three
        /// dot-separated numbers as major + 0.1 x minor + 0.001 x patch: "1.2.3b4" becomes "1.2.3"
        /// and returns 1.203.
        /// </summary>
        public static float ParseVersion(string version)
        {
            var subversion = version.Split('b', 'p')[0];
            var values = subversion.Split('.');
            // Fewer than three parts throw IndexOutOfRangeException, a null version throws on
            // Split, and a non-numeric part throws FormatException from float.Parse; parts after
            // the third are ignored.
            return float.Parse(values[0]) + 0.1f * float.Parse(values[1]) + 0.001f * float.Parse(values[2]);
        }
    }
}
