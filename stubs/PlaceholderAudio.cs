// Stand-in for the game's built XACT audio (the global settings file, the sound banks and the wave banks), which do
// not ship. Every file AudioManager opens that is missing is written under the output folder, with every name taken
// from AudioManager's own tables: its categories, its global variables, the cue variables the game sets, and every cue
// of every sound bank. Each cue is a simple sound playing a short silent wave from the first FE wave bank, which is
// loaded into memory (MonoGame cannot play from a streaming bank).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WindowsGame1
{
    static class PlaceholderAudio
    {
        // The cue variables the game sets by name through AudioManager.SetLocal, and the one Apply3D sets besides
        // the distance.
        static readonly string[] kCueVariables =
        {
            "OrientationAngle", "Intensity", "Gem_Arpeggio", "Impact Number of Items Hit", "Ball_Speed", "Roller Speed",
            "Parasite Speed", "Turning Speed", "EMTR_Gear_Speed",
        };

        // 0.1 s of 16-bit mono silence at 22050 Hz.
        const int kSampleRate = 22050;
        const int kSamples = kSampleRate / 10;

        public static void WriteMissing()
        {
            string folder = Path.Combine(AppContext.BaseDirectory, AudioManager.kAudioFolder);
            Directory.CreateDirectory(folder);

            string[] categories = { AudioManager.kCategorySFX, AudioManager.kCategoryMusic, AudioManager.kCategoryAmbience };
            WriteIfMissing(Path.Combine(AppContext.BaseDirectory, AudioManager.kSettingsFile), SettingsFile(categories));

            string waveBank = Path.GetFileNameWithoutExtension(AudioManager.mFEWaveBanks[0]);
            foreach (AudioManager.BankDefinitions bank in AudioManager.mBankDef)
            {
                WriteIfMissing(folder + bank.mBankFileName, SoundBankFile(bank, waveBank));
            }
            foreach (string[] banks in new[] { AudioManager.mFEWaveBanks, AudioManager.mBEWaveBanks, AudioManager.mStreamingWaveBanks })
            {
                foreach (string file in banks)
                {
                    WriteIfMissing(folder + file, WaveBankFile(Path.GetFileNameWithoutExtension(file)));
                }
            }
        }

        static void WriteIfMissing(string path, byte[] bytes)
        {
            if (!File.Exists(path))
            {
                File.WriteAllBytes(path, bytes);
            }
        }

        static byte[] SettingsFile(string[] categories)
        {
            var variables = new List<(string mName, byte mFlags, float mInit, float mMin, float mMax)>();
            foreach (AudioManager.GlobalDefinitions global in AudioManager.mGlobalDef)
            {
                // Public, global.
                variables.Add((global.mGlobalName, 0x01, global.mGameValue, 0, global.mMaxValue));
            }
            var cueVariables = new List<string>();
            foreach (AudioManager.SoundDefinitions def in AudioManager.mSoundDef)
            {
                cueVariables.Add(def.mDistanceName);
                cueVariables.Add(def.mFacingDirectionName);
            }
            cueVariables.AddRange(kCueVariables);
            foreach (string name in cueVariables)
            {
                if (name != "" && !variables.Exists(v => v.mName == name))
                {
                    // Public, one per cue instance.
                    variables.Add((name, 0x05, 0, -1000000, 1000000));
                }
            }

            var names = new MemoryStream();
            foreach (string name in categories)
            {
                WriteName(names, name);
            }
            int variableNames = (int)names.Length;
            foreach (var variable in variables)
            {
                WriteName(names, variable.mName);
            }

            int categoriesOffset = 77;
            int variablesOffset = categoriesOffset + 10 * categories.Length;
            int namesOffset = variablesOffset + 13 * variables.Count;

            var file = new MemoryStream();
            var writer = WriteHeader(file, 0x46534758, 45, 42);
            writer.Write((ushort)categories.Length);
            writer.Write((ushort)variables.Count);
            writer.Write(new byte[10]);
            writer.Write(categoriesOffset);
            writer.Write(variablesOffset);
            writer.Write(new byte[16]);
            writer.Write(namesOffset);
            writer.Write(namesOffset + variableNames);
            writer.Write(new byte[12]);
            foreach (string name in categories)
            {
                // No instance limit, no fades, 0 dB, public (music also background music).
                writer.Write((byte)0xFF);
                writer.Write(0);
                writer.Write((byte)0);
                writer.Write((ushort)0xFFFF);
                writer.Write((byte)0xB4);
                writer.Write((byte)(name == AudioManager.kCategoryMusic ? 0x03 : 0x02));
            }
            foreach (var variable in variables)
            {
                writer.Write(variable.mFlags);
                writer.Write(variable.mInit);
                writer.Write(variable.mMin);
                writer.Write(variable.mMax);
            }
            writer.Write(names.ToArray());
            return file.ToArray();
        }

        static byte[] SoundBankFile(AudioManager.BankDefinitions bank, string waveBank)
        {
            var cues = new List<string>();
            foreach (AudioManager.SoundDefinitions def in AudioManager.mSoundDef)
            {
                if (def.mBank == bank && def.mSoundName != "" && !cues.Contains(def.mSoundName))
                {
                    cues.Add(def.mSoundName);
                }
            }
            int category = bank.mBankEnum == AudioManager.SoundBankEnum.Music || bank.mBankEnum == AudioManager.SoundBankEnum.MusicFE ? 1 :
                bank.mBankEnum == AudioManager.SoundBankEnum.Ambience ? 2 : 0;

            var names = new MemoryStream();
            foreach (string name in cues)
            {
                WriteName(names, name);
            }

            int cuesOffset = 74;
            int soundsOffset = cuesOffset + 5 * cues.Count;
            int namesOffset = soundsOffset + 12 * cues.Count;
            int waveBanksOffset = namesOffset + (int)names.Length;

            var file = new MemoryStream();
            var writer = WriteHeader(file, 0x4B424453, 46, 43);
            writer.Write((ushort)cues.Count);
            writer.Write((ushort)0);
            writer.Write((ushort)0);
            writer.Write((ushort)cues.Count);
            writer.Write((byte)1);
            writer.Write((ushort)cues.Count);
            writer.Write((ushort)names.Length);
            writer.Write((ushort)0);
            writer.Write(cuesOffset);
            writer.Write(0);
            writer.Write(namesOffset);
            writer.Write(new byte[12]);
            writer.Write(waveBanksOffset);
            writer.Write(new byte[8]);
            writer.Write(soundsOffset);
            for (int i = 0; i < cues.Count; i++)
            {
                writer.Write((byte)0);
                writer.Write(soundsOffset + 12 * i);
            }
            for (int i = 0; i < cues.Count; i++)
            {
                // A simple sound: category, 0 dB, no pitch change, track 0 of wave bank 0.
                writer.Write((byte)0);
                writer.Write((ushort)category);
                writer.Write((byte)0xB4);
                writer.Write((short)0);
                writer.Write((byte)0);
                writer.Write((ushort)0);
                writer.Write((ushort)0);
                writer.Write((byte)0);
            }
            writer.Write(names.ToArray());
            writer.Write(Padded(waveBank));
            return file.ToArray();
        }

        // The header the settings file and the sound banks share: magic, tool and format versions, no CRC, no time
        // stamp, and the Windows platform.
        static BinaryWriter WriteHeader(MemoryStream file, int magic, ushort toolVersion, ushort formatVersion)
        {
            var writer = new BinaryWriter(file);
            writer.Write(magic);
            writer.Write(toolVersion);
            writer.Write(formatVersion);
            writer.Write((ushort)0);
            writer.Write(0L);
            writer.Write((byte)1);
            return writer;
        }

        static byte[] WaveBankFile(string bankName)
        {
            int dataOffset = 52 + 96 + 24;
            int dataLength = kSamples * 2;

            var file = new MemoryStream();
            var writer = new BinaryWriter(file);
            writer.Write(Encoding.ASCII.GetBytes("WBND"));
            writer.Write(46);
            writer.Write(44);
            // Segments: bank data, entry metadata, seek tables, entry names, wave data.
            writer.Write(52);
            writer.Write(96);
            writer.Write(52 + 96);
            writer.Write(24);
            writer.Write(0L);
            writer.Write(0L);
            writer.Write(dataOffset);
            writer.Write(dataLength);

            writer.Write(0);
            writer.Write(1);
            writer.Write(Padded(bankName));
            writer.Write(24);
            writer.Write(0);
            writer.Write(4);
            writer.Write(0);
            writer.Write(0L);

            // PCM, mono, 22050 Hz, block align 2, 16-bit.
            writer.Write(kSamples << 4);
            writer.Write((1 << 2) | (kSampleRate << 5) | (2 << 23) | (1 << 31));
            writer.Write(0);
            writer.Write(dataLength);
            writer.Write(0);
            writer.Write(0);

            writer.Write(new byte[dataLength]);
            return file.ToArray();
        }

        static void WriteName(MemoryStream names, string name)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(name + "\0");
            names.Write(bytes, 0, bytes.Length);
        }

        static byte[] Padded(string name)
        {
            byte[] bytes = new byte[64];
            Encoding.ASCII.GetBytes(name, 0, name.Length, bytes, 0);
            return bytes;
        }
    }
}
