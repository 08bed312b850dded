/*
 * A player's save game: unsigned values by string key, and the cross-platform block list
 * ("onlineUserId|platformGUID" entries joined by commas). BytePack writes both as bytes and
 * ByteUnpack reads them back; an empty array is a fresh save. onlineUserId names the owner and is
 * not packed.
 */
using System.Collections.Generic;
using System.IO;

public class SavedData
{
    Dictionary<string, uint> values = new Dictionary<string, uint>();

    public string onlineUserId { get; set; }

    public string crossPlatformBlockList { get; set; } = string.Empty;

    /// <summary>
    /// A key never set returns defaultValue, which is 0 unless the caller gives one.
    /// </summary>
    public uint getSavedDataForKeyAsUInt(string key, uint defaultValue = 0)
    {
        uint value;
        if (values.TryGetValue(key, out value))
        {
            return value;
        }
        return defaultValue;
    }

    public void setSavedDataForKeyAsUInt(string key, uint value, WriteMode mode)
    {
        uint currentValue;
        if (values.TryGetValue(key, out currentValue))
        {
            // For an existing key, OverwriteIfHigher writes only a strictly greater value: stored
            // 5, then 5 or 3 is ignored and 7 is written. OverwriteIfLower is the mirror, and any
            // other mode always writes. A new key is written in every mode.
            if (mode == WriteMode.OverwriteIfHigher && value <= currentValue)
            {
                return;
            }
            if (mode == WriteMode.OverwriteIfLower && value >= currentValue)
            {
                return;
            }
        }
        values[key] = value;
    }

    public void ClearSavedData()
    {
        values.Clear();
        crossPlatformBlockList = string.Empty;
    }

    public byte[] BytePack()
    {
        using (MemoryStream stream = new MemoryStream())
        {
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Layout: an Int32 count, then each key as a length-prefixed string followed by
                // its 4-byte value, then the block list; ByteUnpack reads in this order.
                writer.Write(values.Count);
                foreach (KeyValuePair<string, uint> pair in values)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value);
                }
                // BinaryWriter.Write(string) throws on null, so null is written as empty.
                writer.Write(crossPlatformBlockList ?? string.Empty);
            }
            // MemoryStream.ToArray still works after the writer has closed the stream.
            return stream.ToArray();
        }
    }

    public void ByteUnpack(byte[] bytes)
    {
        // Clearing first makes the unpacked data replace the current data rather than merge with
        // it.
        ClearSavedData();
        if (bytes == null || bytes.Length == 0)
        {
            return;
        }

        using (BinaryReader reader = new BinaryReader(new MemoryStream(bytes)))
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string key = reader.ReadString();
                // A repeated key keeps its last value.
                values[key] = reader.ReadUInt32();
            }
            crossPlatformBlockList = reader.ReadString();
        }
    }
}
