using System;
using System.Linq;

namespace bLockManager.Services
{
    /// <summary>
    /// Reversible XOR scrambling. The repeating key is stored after the data, followed by one byte
    /// holding the key length.
    /// </summary>
    public class DataObfuscator
    {
        public byte[] Obfuscate(byte[] data, byte[] key)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            if (key == null) throw new ArgumentNullException(nameof(key));
            // The key length has to fit in the single trailing byte.
            if (key.Length == 0 || key.Length > 255)
                throw new ArgumentException("Key length should be between 1 and 255.", nameof(key));

            int dataLength = data.Length;
            byte keyLength = (byte)key.Length;

            // Total length = data length + key length + key length storage (1 byte)
            var result = new byte[dataLength + key.Length + 1];

            // Copy data with the key applied
            for (int i = 0; i < data.Length; i++)
            {
                // The key repeats every keyLength bytes. With a 3-byte key, data byte 4 uses
                // key[1].
                result[i] = (byte)(data[i] ^ key[i % keyLength]);
            }

            // Store the key in the result after the obfuscated data
            for (int i = 0; i < keyLength; i++)
            {
                result[dataLength + i] = key[i];
            }

            // Store the key length at the end
            result[result.Length - 1] = keyLength;

            return result;
        }

        public byte[] Deobfuscate(byte[] rawData)
        {
            if (rawData == null) throw new ArgumentNullException(nameof(rawData));

            int totalLength = rawData.Length;
            if (totalLength == 0) throw new ArgumentException("Data should not be empty.", nameof(rawData));

            // Retrieve key length from the last byte
            byte keyLength = rawData[^1]; // Last byte
            if (keyLength == 0) throw new ArgumentException("Invalid data format.", nameof(rawData));

            int dataLength = totalLength - keyLength - 1;
            // Rejects input shorter than the key plus its length byte.
            if (dataLength < 0) throw new ArgumentException("Invalid data format.", nameof(rawData));
            if (dataLength == 0) return Array.Empty<byte>();

            // Separate the data and the key
            var actualData = new byte[dataLength];
            var key = new byte[keyLength];

            Array.Copy(rawData, 0, actualData, 0, dataLength);
            Array.Copy(rawData, dataLength, key, 0, keyLength);

            // Deobfuscate the data using the key
            for (int i = 0; i < actualData.Length; i++)
            {
                actualData[i] = (byte)(actualData[i] ^ key[i % keyLength]);
            }

            return actualData;
        }
    }
}
