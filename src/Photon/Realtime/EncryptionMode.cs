/*
 * Encryption modes: payload encryption at 0, and the datagram variants at 10 to 12.
 */
namespace Photon.Realtime;

public enum EncryptionMode
{
  PayloadEncryption = 0,
  DatagramEncryption = 10, // 0x0000000A
  DatagramEncryptionRandomSequence = 11, // 0x0000000B
  DatagramEncryptionGCMRandomSequence = 12, // 0x0000000C
}
