/*
 * Provides AES-CBC encryption and decryption without padding, key derivation and random bytes for
 * the ICryptoService interface. Encrypt can return the last cipher block as the IV for the next
 * call, so one stream can be encrypted in chunks. DeriveKey hashes its input with SHA-256, folds
 * the hash to one 16-byte block and encrypts that block under the given key. DeriveKeyChain passes
 * each result on as the key for the next step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace bLockManager.Services {
	public class CryptoService : GALNEREL.BelviDor.Services.ICryptoService {
		/// <summary>
		/// Extracts the next IV (last block of the encrypted data) from encrypted data
		/// </summary>
		static IEnumerable<byte> GetNextIv ( IEnumerable<byte> encryptedData,
			int ivSize ) {
			// A null input counts as size -1, so it fails the length check below unless ivSize is
			// zero.
			var encryptedDataSize = encryptedData?.Count() ?? -1;

			if ( ivSize == 0 ) {
				return new byte[0];
			}

			if ( ivSize < 0 ) {
				throw new ArgumentException( nameof( ivSize ) );
			}

			if ( encryptedDataSize < ivSize ) {
				throw new ArgumentException( nameof( encryptedData ) );
			}

			// Skips everything except the final CryptoBlockSize bytes. In CBC that trailing cipher
			// block is the chaining value for a following encryption.
			return encryptedData.Skip ( encryptedDataSize - GALNEREL.BelviDor.Defines.DataSizes.CryptoBlockSize );
		}

		public IReadOnlyList<byte> Encrypt ( IEnumerable<byte> key,
			IEnumerable<byte> iv,
			IEnumerable<byte> data ) {
			return Encrypt ( key, iv, data, out var _ );
		}

		public IReadOnlyList<byte> Encrypt ( IEnumerable<byte> key,
			IEnumerable<byte> iv,
			IEnumerable<byte> data,
			out IEnumerable<byte> nextIv ) {
			nextIv = null;

			if ( data == null ) {
				throw new ArgumentNullException ( nameof( data ) );
			}

			if ( key == null ) {
				throw new ArgumentNullException ( nameof( key ) );
			}

			if ( iv == null ) {
				throw new ArgumentNullException ( nameof( iv ) );
			}

			byte[] returnValue;
			using ( Aes aes = Aes.Create () ) {
				aes.Mode = CipherMode.CBC;
				aes.Key = key.ToArray ();
				aes.IV = iv.ToArray ();
				// With PaddingMode.None the data length must be a whole number of 16-byte AES
				// blocks, or FlushFinalBlock throws. Output length equals input length, e.g. 48
				// bytes in gives 48 bytes out. The key must be 16, 24 or 32 bytes and the IV 16
				// bytes, or the setters throw.
				aes.Padding = PaddingMode.None;
				using ( var encryptor = aes.CreateEncryptor ( aes.Key, aes.IV ) ) {
					using ( var encryptedDataStream = new MemoryStream () ) {
						using ( var encryptStream = new CryptoStream ( encryptedDataStream, encryptor, CryptoStreamMode.Write ) ) {
							encryptStream.Write ( data.ToArray (), 0, data.Count () );
							encryptStream.FlushFinalBlock ();
							returnValue = encryptedDataStream.ToArray ();
						}
					}
				}
			}

			// nextIv is set only after encryption succeeds. It stays null if any step above
			// throws.
			nextIv = GetNextIv ( returnValue, iv.Count () );

			return returnValue;
		}

		public IReadOnlyList<byte> Decrypt ( IEnumerable<byte> key,
			IEnumerable<byte> iv,
			IEnumerable<byte> data ) {

			if ( data == null ) {
				throw new ArgumentNullException ( nameof( data ) );
			}

			if ( key == null ) {
				throw new ArgumentNullException ( nameof( key ) );
			}

			if ( iv == null ) {
				throw new ArgumentNullException ( nameof( iv ) );
			}

			byte[] returnValue;
			using ( Aes aes = Aes.Create () ) {
				aes.Mode = CipherMode.CBC;
				aes.Key = key.ToArray ();
				aes.IV = iv.ToArray ();
				// No padding is removed, so the plaintext comes back exactly as long as the
				// ciphertext, including any padding the caller added before encrypting.
				aes.Padding = PaddingMode.None;
				using ( var decryptor = aes.CreateDecryptor () ) {
					using ( var encryptedDataStream = new MemoryStream ( data.ToArray () ) ) {
						using ( var decryptStream = new CryptoStream ( encryptedDataStream, decryptor, CryptoStreamMode.Read ) ) {
							using ( var destinationBuffer = new MemoryStream () ) {
								decryptStream.CopyTo ( destinationBuffer );

								returnValue = destinationBuffer.ToArray ();
							}
						}
					}
				}
			}

			return returnValue;
		}

		public IReadOnlyList<byte> DeriveKey ( IEnumerable<byte> key,
			IEnumerable<byte> iv,
			IEnumerable<byte> data ) {

			if ( data == null ) {
				throw new ArgumentNullException ( nameof( data ) );
			}

			if ( key == null ) {
				throw new ArgumentNullException ( nameof( key ) );
			}

			if ( iv == null ) {
				throw new ArgumentNullException ( nameof( iv ) );
			}

			byte[] hashData;
			using ( SHA256 sha256 = SHA256.Create () ) {
				hashData = sha256.ComputeHash ( data.ToArray () );
			}

			// Folds the 32-byte SHA-256 digest into 16 bytes: byte 0 is digest[0] XOR digest[16],
			// and byte 15 is digest[15] XOR digest[31]. Sixteen bytes is exactly one AES block, so
			// the unpadded Encrypt below accepts it and returns a 16-byte key.
			var xorData = new byte[16];
			for ( int i = 0; i < 16; i++ ) {
				xorData[i] = (byte) (hashData[i] ^ hashData[i + 16]);
			}

			return Encrypt ( key, iv, xorData );
		}

		public IReadOnlyList<byte> DeriveKeyChain ( IEnumerable<byte> primaryKey,
			IEnumerable<byte> iv,
			params IEnumerable<byte>[] data ) {

			// With no data items the primary key is returned unchanged as a list. For items a and
			// b the result is DeriveKey(DeriveKey(primaryKey, iv, a), iv, b). From the second step
			// on, the key is the 16-byte output of the previous step, so AES-128 is used.
			IReadOnlyList<byte> returnValue = primaryKey.ToList ();
			for ( int i = 0; i < data.Length; i++ ) {
				returnValue = DeriveKey ( returnValue, iv, data[i] );
			}

			return returnValue;
		}

		public IReadOnlyList<byte> GetRandomBytes ( int length ) {
			using var rng = RandomNumberGenerator.Create ();
			byte[] bytes = new byte[length];
			rng.GetBytes ( bytes );
			return bytes;
		}

		public IReadOnlyList<byte> ScrambleBytes ( IEnumerable<byte> data ) {
			if ( data == null ) {
				throw new ArgumentNullException ( nameof ( data ) );
			}

			// Reverses the byte order, so applying it twice restores the input.
			return data.Reverse ().ToList ();
		}
	}
}
