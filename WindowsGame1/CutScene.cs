using System;
using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    /// <summary>
    /// Story pages shown one after another over the world select: the lines come from
    /// Localization.GetNISString until it gives an empty string. A or Start turns the page, B skips
    /// the rest, and a page turns by itself after kPageTime.
    /// </summary>
    public class CutScene
    {
        public enum CutSceneType
        {
            Intro,
            AfterBoss1Fight,
        }

        const float kPageTime = 6.0f;

        const int kLineLength = 45;

        MainGame mGame;

        CutSceneType mType;

        int mPage;

        float mPageTimer;

        bool mFinished = true;

        bool mInputLatch;

        public void StartCutScene(CutSceneType type, MainGame game)
        {
            mGame = game;
            mType = type;
            mPage = 0;
            mPageTimer = 0.0f;
            mFinished = false;
            // Starts latched so the press that opened the cut scene does not turn the first page.
            mInputLatch = true;
            mGame.mWorldSelect.PlaySound(AudioManager.SoundName.TextBubbleIn);
        }

        public void Update(float time)
        {
            if (mFinished)
            {
                return;
            }

            mPageTimer += time;

            Input.InputData input = Input.GetInput(0);
            bool next = input.mAButton || input.mStartButton;
            bool skip = input.mBButton;

            if (!next && !skip)
            {
                mInputLatch = false;
            }
            else if (!mInputLatch)
            {
                mInputLatch = true;
                if (skip)
                {
                    mFinished = true;
                    mGame.mWorldSelect.PlaySound(AudioManager.SoundName.TextBubbleOut);
                    return;
                }
                mPageTimer = kPageTime;
            }

            if (mPageTimer >= kPageTime)
            {
                mPage++;
                mPageTimer = 0.0f;
                if (Localization.GetNISString(mType, mPage) == "")
                {
                    mFinished = true;
                    mGame.mWorldSelect.PlaySound(AudioManager.SoundName.TextBubbleOut);
                }
                else
                {
                    mGame.mWorldSelect.PlaySound(AudioManager.SoundName.TextBubbleIn);
                }
            }
        }

        public void Draw(Render render)
        {
            if (mFinished)
            {
                return;
            }

            // Each page fades in over its first half second.
            float alpha = Math.Min(1.0f, mPageTimer * 2.0f);

            render.DrawTexture(mGame.mPlayerPoseTextures[mPage % mGame.mPlayerPoseTextures.Length], -4.0f, 0.5f, 4.0f, 8.5f, 0.0f, alpha);
            render.DrawTextureDialog(mGame.mDialogLarge, -14.0f, -8.5f, 14.0f, -0.5f, 0.0f, 0.75f, 3.5f);
            render.DrawNormalString(WrapText(Localization.GetNISString(mType, mPage)), new Vector2(120.0f, 270.0f),
                WorldSelect.FadeColor(0xFFF0F0F0, alpha), 0.6f, 0.35f);
            render.DrawNormalString(mGame.mKeyboardSupport ? "Enter: Next   Esc: Skip" : "[A] Next   [B] Skip",
                new Vector2(560.0f, 420.0f), 0xFFD0D0D0, 0.5f, 0.35f);
        }

        public bool IsFinished()
        {
            return mFinished;
        }

        public CutSceneType GetCutSceneType()
        {
            return mType;
        }

        /// <summary>
        /// Breaks a line at spaces so no row is longer than kLineLength characters; the pages run
        /// up to 110 characters.
        /// </summary>
        static string WrapText(string text)
        {
            string result = "";
            int rowLength = 0;
            foreach (string word in text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (rowLength > 0 && rowLength + 1 + word.Length > kLineLength)
                {
                    result += "\n";
                    rowLength = 0;
                }
                else if (rowLength > 0)
                {
                    result += " ";
                    rowLength++;
                }
                result += word;
                rowLength += word.Length;
            }
            return result;
        }
    }
}
