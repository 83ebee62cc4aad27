/*
 * Checks the ObjectManager readers used for level data. An int, a float, a bool byte, a
 * length-prefixed string and another int are read in order through one shared offset. The offset
 * must then end exactly at the buffer's length.
 */
using System;
using System.Collections.Generic;
using SceneEditor;
using Xunit;

namespace WindowsGame1.Tests
{
    public class LevelBytesTests
    {
        [Fact]
        public void ReadersDecodeLittleEndianValuesAndAdvanceTheOffset()
        {
            List<byte> data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(386));
            data.AddRange(BitConverter.GetBytes(0.25f));
            // One byte for true, then a one-byte length of 3 before the three characters.
            data.Add(1);
            data.Add(3);
            data.AddRange(new byte[] { (byte)'d', (byte)'a', (byte)'t' });
            data.AddRange(BitConverter.GetBytes(-7));
            byte[] array = data.ToArray();

            int ofs = 0;
            Assert.Equal(386, ObjectManager.ReadIntFromArray(array, ref ofs));
            Assert.Equal(0.25f, ObjectManager.ReadFloatFromArray(array, ref ofs));
            Assert.True(ObjectManager.ReadBoolFromArray(array, ref ofs));
            Assert.Equal("dat", ObjectManager.ReadStringFromArray(array, ref ofs));
            Assert.Equal(-7, ObjectManager.ReadIntFromArray(array, ref ofs));
            Assert.Equal(array.Length, ofs);
        }
    }
}
