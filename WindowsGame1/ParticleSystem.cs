/*
 * Runs every effect as emitters that produce particles. CreateParticleSystem fills an Emitter from
 * per-type settings through SetBurst or SetPersistent, spawns any burst at once, and stores the
 * emitter. Each Update first ages the emitters, uses FollowOwner to move them or retire them, and
 * turns each emission rate into whole spawns. It then ages, moves and removes particles, with
 * gravity acting along the line to the board centre. Particles outlive their emitter until their
 * own life ends. Init must run before emitters are created or drawn, because it supplies mTextures
 * and mGame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    /// <summary>
    /// Emitters and their particles. A burst emitter throws all its particles at once; a
    /// persistent one keeps emitting while its owner exists. Particles move under gravity toward
    /// the board centre, fade out and die at the end of their life, and are drawn as camera-facing
    /// (or surface-flat) textured quads through the deferred instanced texture path.
    /// </summary>
    public class ParticleSystem
    {
        public enum ParticleTypes
        {
            Boulders, CheckPoint, CritterParticles, Crystal_Blue, Crystal_Green, Crystal_Red, Explosion, FireProjectile,
            GreenBlob, Heart, Item, MetalPieces, ObjectAppear, PlayerFire, PlayerRocket, PortalParticles, ShooterEmission,
            SnowFlakes, Sparks, SpecialWorld, SpeedArrow, SpeedBoost, SpeedTrail, Splash, StompRings, Sucker, ToggleCircle,
            Torch_Explosion,
        }

        /// <summary>
        /// One generator shared by all spawn jitter: direction, life, size, texture choice and
        /// portal texture.
        /// </summary>
        public static Random sRandom = new Random();

        // Slots of mTextures, filled in Init from the textures the game loads.
        const int kTexSparkle = 0;
        const int kTexSmoke = 1;
        const int kTexGlow = 2;
        const int kTexFire = 3;
        const int kTexGlass = 4;
        const int kTexMetal = 5;
        const int kTexElectric = 6;
        const int kTexStar = 7;
        const int kTexMuzzleFlash = 8;
        const int kTexDust = 9;
        const int kTexBoulder = 10;
        const int kTexHeart = 11;
        const int kTexSpeedArrow = 12;
        const int kTexStompRing = 13;
        const int kTexPortalA = 14;
        const int kTexPortalEffect = 17;
        const int kTexCloud = 18;
        const int kTexItemGrow = 19;
        const int kTexLensFlare = 23;
        const int kTexWater = 26;
        const int kTexSpeedLines = 27;

        const float kSpeedLinesTime = 0.5f;

        /// <summary>
        /// Slots 15, 16, 20, 21, 22, 24 and 25 have no named constant; Init fills them by offset
        /// from a named slot or by literal index. Draw skips any particle whose texture is null.
        /// </summary>
        public Texture2D[] mTextures = new Texture2D[28];

        ContentManager mContent;
        MainGame mGame;

        internal class Particle
        {
            public Vector3 mPos;
            public Vector3 mVelocity;
            /// <summary>
            /// The board centre. The particle's up direction and its gravity both point along the
            /// line from this point.
            /// </summary>
            public Vector3 mCenter;
            /// <summary>
            /// Holds the value already multiplied by the emitter's world size and negated on
            /// inverted boards. A positive value pulls the particle toward mCenter and a negative
            /// one pushes it away.
            /// </summary>
            public float mGravity;
            public float mAge;
            public float mLife;
            public float mSize;
            /// <summary>
            /// Size growth per second of age: drawn size = mSize * (1 + mGrow * age), clamped at 0.
            /// StompRings use 6 and about 0.5 s of life, so a ring ends near 4 times its start
            /// size.
            /// </summary>
            public float mGrow;
            public Color mColor;
            public Texture2D mTexture;
            /// <summary>
            /// Flat particles lie in the surface plane along mAxisX and mAxisY instead of facing
            /// the camera.
            /// </summary>
            public bool mFlat;
            public Vector3 mAxisX;
            public Vector3 mAxisY;
        }

        internal class Emitter
        {
            public ParticleTypes mType;
            public Vector3 mPos;
            public Vector3 mRot;
            public Vector3 mCenter;
            public float mSize;
            public int mVariant;
            /// <summary>
            /// Owner types are checked in FollowOwner. Any other owner, null included, leaves the
            /// emitter where it is.
            /// </summary>
            public object mOwner;
            /// <summary>
            /// Recorded at creation, so a Pieces owner ends the emitter once its line collisions
            /// have all gone.
            /// </summary>
            public bool mOwnerHadCollisions;
            public int mLevelNo;
            public bool mInverted;
            /// <summary>
            /// Seconds since creation. Update removes the emitter once this exceeds mEmitLife.
            /// </summary>
            public float mAge;

            // How it emits: a burst at creation, then mRate per second until mEmitLife.
            public int mBurst;
            public float mRate;
            /// <summary>
            /// Set to float.MaxValue for persistent emitters and to 0 for bursts. A burst emitter
            /// is therefore dropped on the first Update that advances time. The field also defaults
            /// to 0, so an emitter that no switch case sets up emits nothing and is dropped as
            /// well.
            /// </summary>
            public float mEmitLife;
            /// <summary>
            /// Carries the fraction of a spawn from one frame to the next, so low rates still emit
            /// at the right average.
            /// </summary>
            public float mEmitAccum;
            /// <summary>
            /// Position at the previous Update. SpeedTrail measures the owner's speed from it.
            /// </summary>
            public Vector3 mLastPos;

            // What it emits, in units of mSize (the world size).
            public Texture2D mTexture;
            public Texture2D mTexture2;
            public Color mColor;
            public float mParticleLife;
            /// <summary>
            /// Launch speed in world sizes per second before jitter.
            /// </summary>
            public float mSpeed;
            public float mParticleSize;
            public float mGrow;
            /// <summary>
            /// Weight of the surface up direction added to the random direction before it is
            /// normalised. Higher values send particles more nearly straight up; negative values
            /// send them down.
            /// </summary>
            public float mGravity;
            public float mUpBias;
            /// <summary>
            /// Radius, in world sizes, of the ring that particles spawn on. 0 spawns them at the
            /// emitter itself.
            /// </summary>
            public float mSpawnRadius;
            /// <summary>
            /// When set, each particle travels from its spawn point back to the emitter over its
            /// own life.
            /// </summary>
            public bool mInward;
            public bool mFlat;
        }

        /// <summary>
        /// The capacities only size the lists at the start; both lists grow as needed.
        /// </summary>
        internal List<Emitter> mEmitters = new List<Emitter>(64);
        internal List<Particle> mParticles = new List<Particle>(1024);

        /// <summary>
        /// Set to kSpeedLinesTime by a SpeedBoost and counted down in Update. Draw2D fades the
        /// lines with it.
        /// </summary>
        float mSpeedLinesTimer;

        public ParticleSystem(ContentManager content)
        {
            mContent = content;
        }

        /// <summary>
        /// Also calls ResetParticles, so any emitters and particles already present are dropped.
        /// </summary>
        public void Init(MainGame game, GraphicsDevice device)
        {
            mGame = game;

            mTextures[kTexSparkle] = game.mSparkleParticle;
            mTextures[kTexSmoke] = game.mSmokeParticle;
            // Several slots share one texture: glow and lens flare, sparkle and star, fire and
            // muzzle flash.
            mTextures[kTexGlow] = game.mLightTextures[0];
            mTextures[kTexFire] = game.mFireParticle;
            mTextures[kTexGlass] = game.mGlassParticle;
            mTextures[kTexMetal] = game.mMetalParticle;
            mTextures[kTexElectric] = game.mElectricParticle;
            mTextures[kTexStar] = game.mSparkleParticle;
            mTextures[kTexMuzzleFlash] = game.mFireParticle;
            mTextures[kTexDust] = game.mDust;
            mTextures[kTexBoulder] = game.mBoulder;
            mTextures[kTexHeart] = game.mLifeTexture;
            mTextures[kTexSpeedArrow] = game.mSpeedArrow;
            mTextures[kTexStompRing] = game.mStompRing;
            mTextures[kTexPortalA] = game.mPortalParticleA;
            mTextures[kTexPortalA + 1] = game.mPortalParticleB;
            mTextures[kTexPortalA + 2] = game.mPortalParticleC;
            mTextures[kTexPortalEffect] = game.mPortalEffect;
            mTextures[kTexCloud] = game.mEnviroTextures[0];
            mTextures[kTexItemGrow] = game.mGrowItem;
            mTextures[kTexItemGrow + 1] = game.mBombItem;
            mTextures[kTexItemGrow + 2] = game.mFireItem;
            mTextures[kTexItemGrow + 3] = game.mBoomItem;
            mTextures[kTexLensFlare] = game.mLightTextures[0];
            mTextures[24] = game.m1UpItem;
            mTextures[25] = game.mTimerItem;
            mTextures[kTexWater] = game.mWaterSphere;
            mTextures[kTexSpeedLines] = game.mSpeedLines;

            ResetParticles();
        }

        /// <summary>
        /// Starts an emitter of the given type at pos (board space) on the board at centerPos and
        /// scale. size is the effect's size in board units and variant its sub-kind; the emitter
        /// follows its owner and stops with it.
        /// </summary>
        public void CreateParticleSystem(ParticleTypes type, Vector3 pos, Vector3 rot, float size, Vector3 centerPos, float scale,
                                         int variant, object owner, int levelNo, bool inverted = false)
        {
            Emitter e = new Emitter();
            e.mType = type;
            // Board-space position is scaled and then offset. For example, pos (0,10,0) with scale
            // 2 and centre (5,0,0) gives (5,20,0).
            e.mPos = pos * scale + centerPos;
            e.mRot = rot;
            e.mCenter = centerPos;
            e.mSize = size * scale;
            e.mVariant = variant;
            e.mOwner = owner;
            e.mLevelNo = levelNo;
            e.mInverted = inverted;
            Pieces piece = owner as Pieces;
            e.mOwnerHadCollisions = (piece != null && piece.mLineCollisions != null && piece.mLineCollisions.Count > 0);

            // Defaults for fields that a type's case leaves alone. SetBurst and SetPersistent
            // overwrite the texture but not the colour or the up bias.
            e.mColor = Color.White;
            e.mParticleLife = 1.0f;
            e.mSpeed = 1.0f;
            e.mParticleSize = 0.5f;
            e.mUpBias = 1.0f;
            e.mTexture = mTextures[kTexSparkle];

            switch (type)
            {
                case ParticleTypes.Boulders:
                    SetBurst(e, 12, 1.0f, 3.0f, 0.5f, 8.0f, mTextures[kTexBoulder], mTextures[kTexDust]);
                    break;
                case ParticleTypes.CheckPoint:
                    SetPersistent(e, 8.0f, 1.2f, 1.0f, 0.3f, -0.5f, mTextures[kTexSparkle]);
                    e.mUpBias = 3.0f;
                    e.mSpawnRadius = 1.0f;
                    // Variant 0 is gold, 1 is green and any other value is blue.
                    e.mColor = (variant == 0) ? new Color(255, 230, 120) : (variant == 1) ? new Color(140, 255, 140) : new Color(140, 180, 255);
                    break;
                case ParticleTypes.CritterParticles:
                    SetPersistent(e, 6.0f, 0.8f, 0.5f, 0.25f, 0.0f, mTextures[kTexSparkle]);
                    break;
                case ParticleTypes.Crystal_Blue:
                case ParticleTypes.Crystal_Green:
                case ParticleTypes.Crystal_Red:
                    SetBurst(e, 10, 0.6f, 3.0f, 0.4f, 4.0f, mTextures[kTexGlass], mTextures[kTexSparkle]);
                    e.mColor = (type == ParticleTypes.Crystal_Blue) ? new Color(120, 160, 255) :
                        (type == ParticleTypes.Crystal_Green) ? new Color(120, 255, 140) : new Color(255, 120, 120);
                    break;
                case ParticleTypes.Explosion:
                    SetBurst(e, 24, 0.75f, 4.0f, 0.8f, 0.0f, mTextures[kTexFire], mTextures[kTexSmoke]);
                    e.mUpBias = 0.0f;
                    e.mGrow = 1.5f;
                    break;
                case ParticleTypes.FireProjectile:
                    SetPersistent(e, 30.0f, 0.4f, 0.5f, 0.6f, 0.0f, mTextures[kTexFire]);
                    e.mUpBias = 0.0f;
                    e.mGrow = -0.5f;
                    break;
                case ParticleTypes.GreenBlob:
                    SetPersistent(e, 6.0f, 0.7f, 0.5f, 0.3f, 4.0f, mTextures[kTexDust]);
                    e.mColor = new Color(90, 230, 60);
                    break;
                case ParticleTypes.Heart:
                    SetBurst(e, 5, 1.0f, 1.5f, 0.4f, -1.0f, mTextures[kTexHeart], null);
                    break;
                case ParticleTypes.Item:
                    SetPersistent(e, 4.0f, 1.0f, 0.5f, 0.4f, -0.5f, GetItemTexture(variant));
                    e.mSpawnRadius = 1.0f;
                    break;
                case ParticleTypes.MetalPieces:
                    // Variant 1 throws glass shards; any other variant throws metal.
                    SetBurst(e, 10, 0.8f, 3.0f, 0.3f, 8.0f, mTextures[(variant == 1) ? kTexGlass : kTexMetal], null);
                    break;
                case ParticleTypes.ObjectAppear:
                    SetBurst(e, 10, 0.6f, 2.0f, 0.6f, 0.0f, mTextures[kTexDust], mTextures[kTexSparkle]);
                    e.mUpBias = 0.0f;
                    e.mGrow = 1.0f;
                    e.mColor = GetVariantColor(variant);
                    break;
                case ParticleTypes.PlayerFire:
                    // Variant 1 doubles the rate to 60 per second and uses larger particles.
                    SetPersistent(e, (variant == 1) ? 60.0f : 30.0f, 0.3f, 0.5f, (variant == 1) ? 1.0f : 0.6f, 0.0f, mTextures[kTexFire]);
                    e.mUpBias = 0.0f;
                    break;
                case ParticleTypes.PlayerRocket:
                    SetPersistent(e, 40.0f, 0.5f, 3.0f, 0.8f, 0.0f, mTextures[kTexFire]);
                    e.mTexture2 = mTextures[kTexSmoke];
                    e.mUpBias = -2.0f;
                    e.mGrow = 1.0f;
                    break;
                case ParticleTypes.PortalParticles:
                    if (variant == 0)
                    {
                        // One of the three portal textures is picked once per emitter. Each
                        // particle then picks between that texture and the portal effect.
                        SetPersistent(e, 10.0f, 1.0f, 0.0f, 0.3f, 0.0f, mTextures[kTexPortalA + sRandom.Next(3)]);
                        e.mTexture2 = mTextures[kTexPortalEffect];
                        e.mSpawnRadius = 2.0f;
                        e.mInward = true;
                    }
                    else
                    {
                        SetBurst(e, 16, 0.8f, 3.0f, 0.4f, 0.0f, mTextures[kTexPortalA], mTextures[kTexPortalA + 1]);
                        e.mUpBias = 0.0f;
                    }
                    break;
                case ParticleTypes.ShooterEmission:
                    SetBurst(e, 8, 0.6f, 1.5f, 0.5f, 0.0f, mTextures[kTexSmoke], null);
                    e.mGrow = 1.0f;
                    break;
                case ParticleTypes.SnowFlakes:
                    SetPersistent(e, 30.0f, 4.0f, 0.0f, 0.2f, 1.0f, mTextures[kTexSparkle]);
                    break;
                case ParticleTypes.SpecialWorld:
                    SetPersistent(e, 3.0f, 5.0f, 0.0f, 4.0f, 0.0f, mTextures[kTexCloud]);
                    e.mColor = new Color(255, 255, 255, 128);
                    break;
                case ParticleTypes.Sparks:
                    SetPersistent(e, 20.0f, 0.5f, 3.0f, 0.2f, 4.0f, mTextures[kTexElectric]);
                    // Has to come after SetPersistent, which sets mEmitLife to float.MaxValue. Set
                    // here, it makes the sparks stop emitting after 2 seconds.
                    e.mEmitLife = 2.0f;
                    break;
                case ParticleTypes.SpeedArrow:
                    SetPersistent(e, 2.0f, 1.0f, 2.0f, 0.8f, 0.0f, mTextures[kTexSpeedArrow]);
                    e.mFlat = true;
                    break;
                case ParticleTypes.SpeedBoost:
                    SetBurst(e, 12, 0.5f, 3.0f, 0.3f, 0.0f, mTextures[kTexStar], null);
                    e.mUpBias = 0.0f;
                    // Creating any SpeedBoost emitter restarts the screen speed lines drawn by
                    // Draw2D.
                    mSpeedLinesTimer = kSpeedLinesTime;
                    break;
                case ParticleTypes.SpeedTrail:
                    // The base rate is 0; Update replaces it each frame with a rate taken from the
                    // owner's speed.
                    SetPersistent(e, 0.0f, 0.4f, 0.0f, 0.4f, 0.0f, mTextures[kTexSparkle]);
                    e.mGrow = -1.0f;
                    break;
                case ParticleTypes.Splash:
                    SetBurst(e, 14, 0.7f, 3.0f, 0.25f, 8.0f, mTextures[kTexWater], mTextures[kTexDust]);
                    e.mColor = new Color(160, 200, 255);
                    break;
                case ParticleTypes.StompRings:
                    // The variant is the number of rings, at least 1. Speed is 0 and the rings are
                    // flat, so they stay in place and only grow.
                    SetBurst(e, Math.Max(1, variant), 0.5f, 0.0f, 1.0f, 0.0f, mTextures[kTexStompRing], null);
                    e.mFlat = true;
                    e.mGrow = 6.0f;
                    break;
                case ParticleTypes.Sucker:
                    SetPersistent(e, 10.0f, 0.8f, 0.0f, 0.3f, 0.0f, mTextures[kTexDust]);
                    e.mSpawnRadius = 3.0f;
                    e.mInward = true;
                    break;
                case ParticleTypes.ToggleCircle:
                    SetPersistent(e, 3.0f, 1.0f, 0.0f, 1.5f, 0.0f, mTextures[kTexGlow]);
                    e.mFlat = true;
                    break;
                case ParticleTypes.Torch_Explosion:
                    SetBurst(e, 20, 0.8f, 4.0f, 0.6f, -1.0f, mTextures[kTexFire], null);
                    e.mUpBias = 3.0f;
                    break;
            }

            // Set before the burst so the first SpeedTrail speed is measured from the creation
            // point.
            e.mLastPos = e.mPos;
            for (int i = 0; i < e.mBurst; i++)
            {
                Spawn(e);
            }
            mEmitters.Add(e);
        }

        /// <summary>
        /// Calls SetPersistent first and then overrides it, because SetPersistent clears mBurst and
        /// sets an endless mEmitLife.
        /// </summary>
        static void SetBurst(Emitter e, int count, float life, float speed, float size, float gravity, Texture2D texture, Texture2D texture2)
        {
            SetPersistent(e, 0.0f, life, speed, size, gravity, texture);
            e.mBurst = count;
            e.mEmitLife = 0.0f;
            e.mTexture2 = texture2;
        }

        /// <summary>
        /// Leaves mTexture2 untouched, so a persistent emitter keeps whatever second texture its
        /// case assigns afterwards, or none.
        /// </summary>
        static void SetPersistent(Emitter e, float rate, float life, float speed, float size, float gravity, Texture2D texture)
        {
            e.mBurst = 0;
            e.mRate = rate;
            e.mEmitLife = float.MaxValue;
            e.mParticleLife = life;
            e.mSpeed = speed;
            e.mParticleSize = size;
            e.mGravity = gravity;
            e.mTexture = texture;
        }

        /// <summary>
        /// Maps item variants to textures: 0 is the heart, 1 to 4 are slots 19 to 22, 5 is slot 24
        /// and 6 is slot 25. Other values are clamped into 19 to 22; for example 7 gives min(3, 6)
        /// = 3, which is slot 22.
        /// </summary>
        Texture2D GetItemTexture(int variant)
        {
            switch (variant)
            {
                case 0: return mTextures[kTexHeart];
                case 5: return mTextures[24];
                case 6: return mTextures[25];
                default: return mTextures[kTexItemGrow + Math.Min(3, Math.Max(0, variant - 1))];
            }
        }

        /// <summary>
        /// Variants 1 to 4 get a tint; every other value stays white.
        /// </summary>
        static Color GetVariantColor(int variant)
        {
            switch (variant)
            {
                case 1: return new Color(255, 230, 120);
                case 2: return new Color(140, 255, 140);
                case 3: return new Color(140, 180, 255);
                case 4: return new Color(255, 140, 140);
                default: return Color.White;
            }
        }

        /// <summary>
        /// Takes a random point in the cube from -1 to 1 and normalises it. Near the origin it
        /// returns Up so that Normalize is never given a zero vector.
        /// </summary>
        static Vector3 RandomUnit()
        {
            Vector3 v = new Vector3((float)sRandom.NextDouble() * 2 - 1, (float)sRandom.NextDouble() * 2 - 1, (float)sRandom.NextDouble() * 2 - 1);
            if (v.LengthSquared() < 1e-6f)
                return Vector3.Up;
            return Vector3.Normalize(v);
        }

        /// <summary>
        /// Gives the outward direction from the board centre at pos, or world Up when pos sits on
        /// the centre. The result is flipped on inverted boards.
        /// </summary>
        Vector3 GetUp(Emitter e, Vector3 pos)
        {
            Vector3 up = pos - e.mCenter;
            up = (up.LengthSquared() > 0) ? Vector3.Normalize(up) : Vector3.Up;
            return e.mInverted ? -up : up;
        }

        void Spawn(Emitter e)
        {
            Particle p = new Particle();
            Vector3 up = GetUp(e, e.mPos);
            Vector3 dir = RandomUnit();

            p.mPos = e.mPos;
            p.mCenter = e.mCenter;
            // Life and size both get jitter from 0.75 to 1.25 times. For example, an Explosion
            // life of 0.75 becomes 0.5625 to 0.9375 seconds.
            p.mLife = e.mParticleLife * (0.75f + 0.5f * (float)sRandom.NextDouble());
            p.mSize = e.mSize * e.mParticleSize * (0.75f + 0.5f * (float)sRandom.NextDouble());
            p.mGrow = e.mGrow;
            p.mGravity = e.mGravity * e.mSize * (e.mInverted ? -1 : 1);
            p.mColor = e.mColor;
            // When a second texture exists, each particle has an even chance of using it.
            p.mTexture = (e.mTexture2 != null && sRandom.Next(2) == 1) ? e.mTexture2 : e.mTexture;
            p.mFlat = e.mFlat;

            if (e.mSpawnRadius > 0)
            {
                // Spawn on a ring around the emitter in the surface plane.
                Vector3 ring = dir - up * Vector3.Dot(dir, up);
                if (ring.LengthSquared() > 1e-6f)
                    p.mPos += Vector3.Normalize(ring) * e.mSize * e.mSpawnRadius;
            }

            if (e.mType == ParticleTypes.SnowFlakes || e.mType == ParticleTypes.SpecialWorld)
            {
                // Environment particles appear around player one's view and drift onto the board.
                Camera camera = CameraManager.GetCamera(0);
                Vector3 target = camera.CameraTarget;
                Vector3 upAtTarget = GetUp(e, target);
                Vector3 offset = dir - upAtTarget * Vector3.Dot(dir, upAtTarget);
                // Works on a scale of half the camera distance. At 40 units from its target,
                // particles appear up to 20 units across the surface and 10 units above the
                // target.
                float range = (target - camera.CameraPosition).Length() * 0.5f;
                p.mPos = target + offset * range + upAtTarget * range * 0.5f;
                // Snow falls toward the surface. SpecialWorld clouds instead drift sideways, along
                // up crossed with the emitter's mRot.
                p.mVelocity = -upAtTarget * e.mSize * 0.5f;
                if (e.mType == ParticleTypes.SpecialWorld)
                    p.mVelocity = Vector3.Cross(upAtTarget, e.mRot) * e.mSize * 0.5f;
            }
            else if (e.mInward)
            {
                // With zero gravity, as for Sucker and portals, this lands the particle on the
                // emitter just as it dies. For example, spawning 6 units out with 0.8 s of life
                // gives 7.5 units per second.
                p.mVelocity = (e.mPos - p.mPos) / p.mLife;
            }
            else if (e.mFlat)
            {
                p.mVelocity = Vector3.Zero;
            }
            else
            {
                Vector3 v = dir + up * e.mUpBias;
                if (v.LengthSquared() > 1e-6f)
                    v.Normalize();
                // The final speed is mSpeed times the world size, times a random 0.5 to 1.5.
                p.mVelocity = v * e.mSpeed * e.mSize * (0.5f + (float)sRandom.NextDouble());
            }

            if (p.mFlat)
            {
                // Projects mRot into the surface plane to give the quad's X axis. If mRot is zero
                // or lies along up, any perpendicular is used instead. Y is then up crossed with
                // X.
                Vector3 along = e.mRot - up * Vector3.Dot(e.mRot, up);
                p.mAxisX = (along.LengthSquared() > 1e-6f) ? Vector3.Normalize(along) : GameMath.GetPerpendicularVector(up);
                p.mAxisY = Vector3.Cross(up, p.mAxisX);
                // Lifts the quad off the surface by 5% of the world size.
                p.mPos += up * e.mSize * 0.05f;
                // A speed arrow slides along the way it points.
                if (e.mType == ParticleTypes.SpeedArrow)
                    p.mVelocity = p.mAxisX * e.mSpeed * e.mSize;
            }

            mParticles.Add(p);
        }

        /// <summary>
        /// Moves the emitter with its owner. Returns false once the owner has gone.
        /// </summary>
        bool FollowOwner(Emitter e)
        {
            // Balls are checked before Pieces, BallFire, PlayerSpawn and MainGame, and only the
            // first match is used.
            Ball ball = e.mOwner as Ball;
            if (ball != null)
            {
                if (!ball.mEnabled)
                    return false;
                e.mPos = ball.GetCalculatedPositionWithZ();
                return true;
            }

            Pieces piece = e.mOwner as Pieces;
            if (piece != null)
            {
                if (e.mOwnerHadCollisions && piece.mLineCollisions.Count == 0)
                    return false;
                // Only FireProjectile follows a moving piece; other piece effects stay where they
                // were created.
                if (e.mType == ParticleTypes.FireProjectile)
                    e.mPos = piece.GetAbsolutePosition();
                return true;
            }

            Ball.BallFire fire = e.mOwner as Ball.BallFire;
            if (fire != null)
            {
                if (!fire.mActive)
                    return false;
                // Treats the owner's mPos as a direction from the centre and keeps the emitter at
                // its current distance along it.
                e.mPos = fire.mPos * (e.mPos - e.mCenter).Length() + e.mCenter;
                return true;
            }

            Ball.PlayerSpawn spawn = e.mOwner as Ball.PlayerSpawn;
            if (spawn != null)
            {
                if (spawn.mSpawnMode == Ball.PlayerSpawnMode.SuckedIn)
                    return false;
                e.mPos = spawn.mPos * (e.mPos - e.mCenter).Length() + e.mCenter;
                return true;
            }

            MainGame game = e.mOwner as MainGame;
            // A MainGame owner is followed only for PlayerRocket, and mVariant is used as the
            // player index.
            if (game != null && e.mType == ParticleTypes.PlayerRocket)
            {
                if (!game.mBoostParticles[e.mVariant])
                    return false;
                e.mPos = game.mBoostPlayerPosition[e.mVariant] + e.mCenter;
                return true;
            }

            return true;
        }

        public void ResetParticles()
        {
            // Drops all emitters, persistent ones included, so effects started before the reset
            // never resume.
            mEmitters.Clear();
            mParticles.Clear();
            mSpeedLinesTimer = 0.0f;
        }

        public void Update(float time)
        {
            mSpeedLinesTimer = Math.Max(0.0f, mSpeedLinesTimer - time);

            // Iterates backwards so that RemoveAt does not skip the next emitter.
            for (int i = mEmitters.Count - 1; i >= 0; i--)
            {
                Emitter e = mEmitters[i];
                e.mAge += time;

                // Removing an emitter only stops new spawns; its particles continue until their
                // life ends.
                if (!FollowOwner(e) || e.mAge > e.mEmitLife)
                {
                    mEmitters.RemoveAt(i);
                    continue;
                }

                float rate = e.mRate;
                if (e.mType == ParticleTypes.SpeedTrail && time > 0)
                {
                    // The trail thickens with the owner's speed.
                    float speed = (e.mPos - e.mLastPos).Length() / time;
                    // Rate is speed in world sizes per second, times 4, capped at 60. For example,
                    // with size 2 and 0.2 units moved in 1/60 s, the speed is 12, giving 12 / 2 *
                    // 4 = 24 spawns per second.
                    rate = Math.Min(60.0f, speed / Math.Max(e.mSize, 1e-6f) * 4.0f);
                }
                e.mLastPos = e.mPos;

                e.mEmitAccum += rate * time;
                // A loop rather than a single check, so a long frame can spawn several particles.
                // At 30 per second with a 0.05 s frame, the accumulator gains 1.5.
                while (e.mEmitAccum >= 1.0f)
                {
                    Spawn(e);
                    e.mEmitAccum -= 1.0f;
                }
            }

            for (int i = mParticles.Count - 1; i >= 0; i--)
            {
                Particle p = mParticles[i];
                p.mAge += time;
                if (p.mAge >= p.mLife)
                {
                    // Swap-removes the particle: the last particle moves into this slot. Because
                    // the loop runs backwards, that particle has already been updated this frame
                    // and is not updated twice.
                    mParticles[i] = mParticles[mParticles.Count - 1];
                    mParticles.RemoveAt(mParticles.Count - 1);
                    continue;
                }

                Vector3 up = p.mPos - p.mCenter;
                if (up.LengthSquared() > 0)
                    p.mVelocity -= Vector3.Normalize(up) * p.mGravity * time;
                p.mPos += p.mVelocity * time;
            }
        }

        /// <summary>
        /// Queues every particle as a textured quad in the 3D scene, once per view with the
        /// view's camera so that each faces its own camera.
        /// </summary>
        public void Draw(Render render)
        {
            // The renderer's view settings are saved here and restored at the end, so callers see
            // them unchanged.
            bool cameraView = render.mCameraView;
            int playerIdx = render.mPlayerIdx;
            render.mCameraView = true;

            int numViews = Math.Max(1, mGame.mNumPlayers);
            for (int n = 0; n < numViews; n++)
            {
                // With several views each pass is tagged with its player index; a single view uses
                // -1.
                render.mPlayerIdx = (numViews > 1) ? n : -1;

                Camera camera = CameraManager.GetCamera(n);
                Vector3 forward = camera.CameraTarget - camera.CameraPosition;
                Vector3 side = camera.CameraSide;
                // A camera with no forward or side direction cannot orient the quads, so that view
                // is skipped.
                if (forward.LengthSquared() < 1e-12f || side.LengthSquared() < 1e-12f)
                    continue;
                side.Normalize();
                // Builds the billboard up axis from the camera's side and forward, so quads face
                // this view's camera.
                Vector3 up = Vector3.Normalize(Vector3.Cross(side, forward));

                foreach (Particle p in mParticles)
                {
                    if (p.mTexture == null)
                        continue;

                    float t = p.mAge / p.mLife;
                    float size = Math.Max(0.0f, p.mSize * (1.0f + p.mGrow * p.mAge));
                    Color col = p.mColor;
                    // Alpha falls linearly with age: at half its life a particle is drawn at half
                    // its own alpha.
                    col.A = (byte)(p.mColor.A * (1.0f - t));

                    Vector3 x = (p.mFlat ? p.mAxisX : side) * size;
                    Vector3 y = (p.mFlat ? p.mAxisY : up) * size;
                    render.DrawTexture(p.mTexture, p.mPos - x - y, p.mPos - x + y, p.mPos + x - y, p.mPos + x + y, col.PackedValue);
                }
            }

            render.mPlayerIdx = playerIdx;
            render.mCameraView = cameraView;
        }

        /// <summary>
        /// Screen speed lines for a moment after a speed boost.
        /// </summary>
        public void Draw2D(Render render)
        {
            if (mSpeedLinesTimer > 0.0f && mTextures[kTexSpeedLines] != null)
            {
                // The last argument fades from 1 to 0 over kSpeedLinesTime; for example, 0.25 s
                // left gives 0.5.
                render.DrawTexture(mTextures[kTexSpeedLines], -1.0f, -1.0f, 1.0f, 1.0f, 0.0f, mSpeedLinesTimer / kSpeedLinesTime);
            }
        }
    }
}
