/*
 * Samples, from a background thread, which game and render section is active and shows the
 * statistics as a debug overlay. Start and End calls only overwrite two static fields, and the
 * public mInUpdate and mInDraw flags are read the same way. Once Initialize starts the sampler, it
 * copies those four values about once per millisecond into 2000-slot ring buffers under sLock.
 * DrawProfileScreen, toggled with F6, takes the same lock and reduces the buffers to each
 * section's share of samples and its longest consecutive run.
 */
using System.Threading;

namespace WindowsGame1
{
    /// <summary>
    /// A utility class that samples the active game and render sections to profile the game.
    /// </summary>
    class Profiler
    {
        /// <summary>
        /// Each value is an array index: None (0) collects samples taken outside any section, and
        /// NumMainSections must stay last because it sizes the statistics arrays.
        /// </summary>
        public enum MainGameSection
        {
            None = 0,
            MainUpdate,
            BaseDraw,
            PhantomUpdate,
            AudioUpdate,
            StateTransitionUpdate,
            DebugUpdate,
            WaitForGPU,
            MiscUpdate,
            Particles,
            WorldSelect,

            DrawGame,
            DrawParticles,
            DrawWorld,
            DrawHUD,

            NumMainSections,
        };

        /// <summary>
        /// Indexed the same way; NumSections, kept last, sizes the render arrays.
        /// </summary>
        public enum MainRenderSection
        {
            None = 0,
            RenderShadows,
            RenderLevels,
            RenderPieces,
            RenderSky,
            RenderCharacter,
            RenderCustom,
            RenderParticles,
            RenderProcedural,
            RenderHUD,
            RenderGlow,

            NumSections,
        };

        /// <summary>
        /// Ring length in samples; every percentage divides by it, and with Sleep(1) between
        /// samples it spans at least two seconds.
        /// </summary>
        const int kNumSections = 2000;
        private static MainGameSection sCurrentMainSection = 0;
        private static MainRenderSection sCurrentRenderSection = 0;

        /// <summary>
        /// Slot last written; the sampler increments before writing, so the first sample lands in
        /// slot 1.
        /// </summary>
        private static int mSectionNo = 0;

        /// <summary>
        /// Parallel arrays: slot i of each is one sample, and unwritten slots stay None/false and
        /// are counted that way.
        /// </summary>
        private static MainGameSection[] sMainGameSection =
                          new MainGameSection[kNumSections];
        private static MainRenderSection[] sMainRenderSection =
                          new MainRenderSection[kNumSections];
        private static bool[] sInUpdate = new bool[kNumSections];
        private static bool[] sInDraw = new bool[kNumSections];
        private static Thread mThread;
        private static object sLock = new object();
        /// <summary>
        /// Sampler loop condition, cleared by UnInitialize.
        /// </summary>
        private static int mContinueThread = 1;
        public static bool mInUpdate = false;
        public static bool mInDraw = false;
        private static bool mHasPressed = true;
        private static bool mProfilerEnabled = false;

        /// <summary>
        /// Sections do not nest: a start replaces whatever was current, written without sLock, so
        /// the sampler records whichever value is set at its next tick.
        /// </summary>
        public static void StartMainSection(MainGameSection section)
        {
            sCurrentMainSection = section;
        }

        /// <summary>
        /// Resets to None whichever section was started.
        /// </summary>
        public static void EndMainSection()
        {
            sCurrentMainSection = MainGameSection.None;
        }

        public static void StartRenderSection(MainRenderSection section)
        {
            sCurrentRenderSection = section;
        }

        public static void EndRenderSection()
        {
            sCurrentRenderSection = MainRenderSection.None;
        }

        /// <summary>
        /// Without this the buffers stay all None and the overlay reports None at 100%.
        /// </summary>
        public static void Initialize()
        {
            mThread = new Thread(ProfilerThread);
            mThread.Start();
        }

        /// <summary>
        /// Only clears the flag; the thread is not joined and ends after its current sleep and
        /// sample.
        /// </summary>
        public static void UnInitialize()
        {
            mContinueThread = 0;
        }

        public static void DrawProfileScreen(MainGame game)
        {
            // F6 toggles the overlay once per press. mHasPressed starts true, so a key held at
            // start does not toggle it.
            bool pressed = Microsoft.Xna.Framework.Input.Keyboard.GetState().IsKeyDown(Microsoft.Xna.Framework.Input.Keys.F6);
            if (pressed && !mHasPressed)
            {
                mProfilerEnabled = !mProfilerEnabled;
            }
            mHasPressed = pressed;

            // Key state is tracked above even while off, so the next press is still seen.
            if (!mProfilerEnabled)
            {
                return;
            }

            int updateCount = 0;
            int drawCount = 0;

            int[] maxDuration = new int[(int)MainGameSection.NumMainSections];
            int[] maxDurationRender = new int[(int)MainRenderSection.NumSections];
            int[] sectionCount = new int[(int)MainGameSection.NumMainSections];
            int[] sectionCountRender = new int[(int)MainRenderSection.NumSections];
            for (int i = 0; i < (int)MainGameSection.NumMainSections; i++)
            {
                maxDuration[i] = 0;
                sectionCount[i] = 0;
            }

            for (int i = 0; i < (int)MainRenderSection.NumSections; i++)
            {
                maxDurationRender[i] = 0;
                sectionCountRender[i] = 0;
            }

            MainGameSection currentSection = MainGameSection.None;
            int currentDrawCount = 0;

            MainRenderSection currentRenderSection = MainRenderSection.None;
            int currentDrawCountRender = 0;

            // Both passes hold sLock, so the sampler waits and the scan sees one consistent
            // snapshot.
            lock (sLock)
            {
                // Determine the max lengths of the sections.
                for (int i = 0; i < kNumSections; i++)
                {
                    // Find out how longest of the same sections.
                    // First the main game sections.
                    if (sMainGameSection[i] != currentSection)
                    {
                        // A run closes when the section changes; its length counts consecutive
                        // samples. For slots [A, A, B, A] the counts go 1, 2, then B 1, then A 1,
                        // so maxDuration[A] ends at 2 and maxDuration[B] at 1, in samples rather
                        // than milliseconds.
                        if (currentSection >= MainGameSection.None &&
                            currentDrawCount > maxDuration[(int)currentSection])
                        {
                            maxDuration[(int)currentSection] = currentDrawCount;
                        }
                        currentSection = sMainGameSection[i];
                        currentDrawCount = 0;
                    }
                    currentDrawCount++;

                    // Then the render sections.
                    if (sMainRenderSection[i] != currentRenderSection)
                    {
                        if (currentRenderSection >= MainRenderSection.None &&
                            currentDrawCountRender >
                            maxDurationRender[(int)currentRenderSection])
                        {
                            maxDurationRender[(int)currentRenderSection] = 
                                currentDrawCountRender;
                        }
                        currentRenderSection = sMainRenderSection[i];
                        currentDrawCountRender = 0;
                    }
                    currentDrawCountRender++;

                    // Updating after every increment, not only on change, records the run still
                    // open at slot 1999.
                    if (currentSection >= MainGameSection.None &&
                        currentDrawCount > maxDuration[(int)currentSection])
                    {
                        maxDuration[(int)currentSection] = currentDrawCount;
                    }
                    if (currentRenderSection >= MainRenderSection.None &&
                        currentDrawCountRender >
                        maxDurationRender[(int)currentRenderSection])
                    {
                        maxDurationRender[(int)currentRenderSection] = 
                            currentDrawCountRender;
                    }
                }

                // Determine the frequency of occurance and if in main update or draw.
                for (int i = 0; i < kNumSections; i++)
                {
                    // Each slot adds one to exactly one game section and one render section, so
                    // each group's percentages sum to 100.
                    sectionCount[(int)sMainGameSection[i]] += 1;
                    sectionCountRender[(int)sMainRenderSection[i]] += 1;
                    if (sInDraw[i])
                    {
                        drawCount++;
                    }
                    if (sInUpdate[i])
                    {
                        updateCount++;
                    }
                }
            }

            // Write the results.
            game.DrawShadowedStringDebug("Update  " + (100.0f * updateCount) / kNumSections + "%",
                new Microsoft.Xna.Framework.Vector2(100.0f, 50.0f),
                Microsoft.Xna.Framework.Color.White);
            // Share is 100 × samples / kNumSections: 500 of 2000 samples with sInDraw set prints
            // 25%.
            game.DrawShadowedStringDebug("Draw  " + (100.0f * drawCount) / kNumSections + "%",
                new Microsoft.Xna.Framework.Vector2(100.0f, 70.0f),
                Microsoft.Xna.Framework.Color.White);
            // One row per game section, None included, 20 pixels apart from y = 100; each shows
            // share of samples, then longest run.
            for (int i = 0; i < (int)MainGameSection.NumMainSections; i++)
            {
                game.DrawShadowedStringDebug(((MainGameSection)i).ToString() + 
                    "  " + (100.0f * sectionCount[i]) / kNumSections + "% / " +
                    maxDuration[i],
                    new Microsoft.Xna.Framework.Vector2(100.0f, 
                        (float)(100 + i * 20)), 
                    Microsoft.Xna.Framework.Color.White);
            }

            // Render rows use the same layout in a second column at x = 600.
            for (int i = 0; i < (int)MainRenderSection.NumSections; i++)
            {
                game.DrawShadowedStringDebug(((MainRenderSection)i).ToString() +
                    "  " + (100.0f * sectionCountRender[i]) / kNumSections +
                    "% / " + maxDurationRender[i],
                    new Microsoft.Xna.Framework.Vector2(600.0f, 
                        (float)(100 + i * 20)),
                    Microsoft.Xna.Framework.Color.White);
            }

            // I'm always wanting to know this too.
            game.DrawShadowedStringDebug("TextureLoad " +
                game.mLoadTimeTexturesMS / 1000.0f,
                new Microsoft.Xna.Framework.Vector2(600.0f, 380.0f),
                Microsoft.Xna.Framework.Color.White);
            // These load-time fields are divided by 1000 before printing, so 2500 shows as 2.5.
            game.DrawShadowedStringDebug("ArtModelLoad " +
                game.mLoadTimeArtModelsMS / 1000.0f,
                new Microsoft.Xna.Framework.Vector2(600.0f, 400.0f),
                Microsoft.Xna.Framework.Color.White);
            game.DrawShadowedStringDebug("AudioLoad " +
                game.mLoadTimeAudioMS / 1000.0f,
                new Microsoft.Xna.Framework.Vector2(600.0f, 420.0f),
                Microsoft.Xna.Framework.Color.White);
        }

        public static void ProfilerThread()
        {
            if (System.OperatingSystem.IsWindows())
                mThread.SetApartmentState(ApartmentState.MTA);
            // Highest priority improves the chance that each sample is taken right after its sleep
            // ends.
            mThread.Priority = ThreadPriority.Highest;
            while (mContinueThread > 0)
            {
                // Thread.Sleep(1) waits at least a millisecond and can wait longer depending on
                // the system timer, so run lengths are ticks, not exact milliseconds.
                Thread.Sleep(1);
                lock (sLock)
                {
                    // Advance then write, wrapping at kNumSections, so after slot 1999 comes slot
                    // 0 and the newest sample overwrites the oldest.
                    mSectionNo = (mSectionNo + 1) % kNumSections;
                    sMainGameSection[mSectionNo] = sCurrentMainSection;
                    sMainRenderSection[mSectionNo] = sCurrentRenderSection;
                    sInUpdate[mSectionNo] = mInUpdate;
                    sInDraw[mSectionNo] = mInDraw;
                }
            }
        }
    }
}
