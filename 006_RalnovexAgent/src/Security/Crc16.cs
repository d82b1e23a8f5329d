using System;

namespace Ralnovex.Agent.Security
{
    internal static class Crc16
    {
        /// <summary>
        ///     CRC-16/ARC, poly=0x8005, init=0x0000, refin=true, refout=true, xorout=0x0000, check=0xBB3D
        /// </summary>
        private static readonly ushort[] crcTable;

        static Crc16()
        {
            //
            // 00 = 0x0000
            // 01 = 0xc0c1
            // 02 = 0xc181
            // 03 = 0x0140
            // 04 = 0xc301
            // 05 = 0x03c0
            // 06 = 0x0280
            // 07 = 0xc241
            // 08 = 0xc601
            // 09 = 0x06c0
            // 0A = 0x0780
            // 0B = 0xc741
            // 0C = 0x0500
            // 0D = 0xc5c1
            // 0E = 0xc481
            // 0F = 0x0440
            // 10 = 0xcc01
            // 11 = 0x0cc0
            // 12 = 0x0d80
            // 13 = 0xcd41
            // 14 = 0x0f00
            // 15 = 0xcfc1
            // 16 = 0xce81
            // 17 = 0x0e40
            // 18 = 0x0a00
            // 19 = 0xcac1
            // 1A = 0xcb81
            // 1B = 0x0b40
            // 1C = 0xc901
            // 1D = 0x09c0
            // 1E = 0x0880
            // 1F = 0xc841
            // 20 = 0xd801
            // 21 = 0x18c0
            // 22 = 0x1980
            // 23 = 0xd941
            // 24 = 0x1b00
            // 25 = 0xdbc1
            // 26 = 0xda81
            // 27 = 0x1a40
            // 28 = 0x1e00
            // 29 = 0xdec1
            // 2A = 0xdf81
            // 2B = 0x1f40
            // 2C = 0xdd01
            // 2D = 0x1dc0
            // 2E = 0x1c80
            // 2F = 0xdc41
            // 30 = 0x1400
            // 31 = 0xd4c1
            // 32 = 0xd581
            // 33 = 0x1540
            // 34 = 0xd701
            // 35 = 0x17c0
            // 36 = 0x1680
            // 37 = 0xd641
            // 38 = 0xd201
            // 39 = 0x12c0
            // 3A = 0x1380
            // 3B = 0xd341
            // 3C = 0x1100
            // 3D = 0xd1c1
            // 3E = 0xd081
            // 3F = 0x1040
            // 40 = 0xf001
            // 41 = 0x30c0
            // 42 = 0x3180
            // 43 = 0xf141
            // 44 = 0x3300
            // 45 = 0xf3c1
            // 46 = 0xf281
            // 47 = 0x3240
            // 48 = 0x3600
            // 49 = 0xf6c1
            // 4A = 0xf781
            // 4B = 0x3740
            // 4C = 0xf501
            // 4D = 0x35c0
            // 4E = 0x3480
            // 4F = 0xf441
            // 50 = 0x3c00
            // 51 = 0xfcc1
            // 52 = 0xfd81
            // 53 = 0x3d40
            // 54 = 0xff01
            // 55 = 0x3fc0
            // 56 = 0x3e80
            // 57 = 0xfe41
            // 58 = 0xfa01
            // 59 = 0x3ac0
            // 5A = 0x3b80
            // 5B = 0xfb41
            // 5C = 0x3900
            // 5D = 0xf9c1
            // 5E = 0xf881
            // 5F = 0x3840
            // 60 = 0x2800
            // 61 = 0xe8c1
            // 62 = 0xe981
            // 63 = 0x2940
            // 64 = 0xeb01
            // 65 = 0x2bc0
            // 66 = 0x2a80
            // 67 = 0xea41
            // 68 = 0xee01
            // 69 = 0x2ec0
            // 6A = 0x2f80
            // 6B = 0xef41
            // 6C = 0x2d00
            // 6D = 0xedc1
            // 6E = 0xec81
            // 6F = 0x2c40
            // 70 = 0xe401
            // 71 = 0x24c0
            // 72 = 0x2580
            // 73 = 0xe541
            // 74 = 0x2700
            // 75 = 0xe7c1
            // 76 = 0xe681
            // 77 = 0x2640
            // 78 = 0x2200
            // 79 = 0xe2c1
            // 7A = 0xe381
            // 7B = 0x2340
            // 7C = 0xe101
            // 7D = 0x21c0
            // 7E = 0x2080
            // 7F = 0xe041
            // 80 = 0xa001
            // 81 = 0x60c0
            // 82 = 0x6180
            // 83 = 0xa141
            // 84 = 0x6300
            // 85 = 0xa3c1
            // 86 = 0xa281
            // 87 = 0x6240
            // 88 = 0x6600
            // 89 = 0xa6c1
            // 8A = 0xa781
            // 8B = 0x6740
            // 8C = 0xa501
            // 8D = 0x65c0
            // 8E = 0x6480
            // 8F = 0xa441
            // 90 = 0x6c00
            // 91 = 0xacc1
            // 92 = 0xad81
            // 93 = 0x6d40
            // 94 = 0xaf01
            // 95 = 0x6fc0
            // 96 = 0x6e80
            // 97 = 0xae41
            // 98 = 0xaa01
            // 99 = 0x6ac0
            // 9A = 0x6b80
            // 9B = 0xab41
            // 9C = 0x6900
            // 9D = 0xa9c1
            // 9E = 0xa881
            // 9F = 0x6840
            // A0 = 0x7800
            // A1 = 0xb8c1
            // A2 = 0xb981
            // A3 = 0x7940
            // A4 = 0xbb01
            // A5 = 0x7bc0
            // A6 = 0x7a80
            // A7 = 0xba41
            // A8 = 0xbe01
            // A9 = 0x7ec0
            // AA = 0x7f80
            // AB = 0xbf41
            // AC = 0x7d00
            // AD = 0xbdc1
            // AE = 0xbc81
            // AF = 0x7c40
            // B0 = 0xb401
            // B1 = 0x74c0
            // B2 = 0x7580
            // B3 = 0xb541
            // B4 = 0x7700
            // B5 = 0xb7c1
            // B6 = 0xb681
            // B7 = 0x7640
            // B8 = 0x7200
            // B9 = 0xb2c1
            // BA = 0xb381
            // BB = 0x7340
            // BC = 0xb101
            // BD = 0x71c0
            // BE = 0x7080
            // BF = 0xb041
            // C0 = 0x5000
            // C1 = 0x90c1
            // C2 = 0x9181
            // C3 = 0x5140
            // C4 = 0x9301
            // C5 = 0x53c0
            // C6 = 0x5280
            // C7 = 0x9241
            // C8 = 0x9601
            // C9 = 0x56c0
            // CA = 0x5780
            // CB = 0x9741
            // CC = 0x5500
            // CD = 0x95c1
            // CE = 0x9481
            // CF = 0x5440
            // D0 = 0x9c01
            // D1 = 0x5cc0
            // D2 = 0x5d80
            // D3 = 0x9d41
            // D4 = 0x5f00
            // D5 = 0x9fc1
            // D6 = 0x9e81
            // D7 = 0x5e40
            // D8 = 0x5a00
            // D9 = 0x9ac1
            // DA = 0x9b81
            // DB = 0x5b40
            // DC = 0x9901
            // DD = 0x59c0
            // DE = 0x5880
            // DF = 0x9841
            // E0 = 0x8801
            // E1 = 0x48c0
            // E2 = 0x4980
            // E3 = 0x8941
            // E4 = 0x4b00
            // E5 = 0x8bc1
            // E6 = 0x8a81
            // E7 = 0x4a40
            // E8 = 0x4e00
            // E9 = 0x8ec1
            // EA = 0x8f81
            // EB = 0x4f40
            // EC = 0x8d01
            // ED = 0x4dc0
            // EE = 0x4c80
            // EF = 0x8c41
            // F0 = 0x4400
            // F1 = 0x84c1
            // F2 = 0x8581
            // F3 = 0x4540
            // F4 = 0x8701
            // F5 = 0x47c0
            // F6 = 0x4680
            // F7 = 0x8641
            // F8 = 0x8201
            // F9 = 0x42c0
            // FA = 0x4380
            // FB = 0x8341
            // FC = 0x4100
            // FD = 0x81c1
            // FE = 0x8081
            // FF = 0x4040
            //
            crcTable = new ushort[256];

            // Builds the 256-entry table for the reflected 0xA001 polynomial, so ComputeHash can
            // process a whole byte per step.
            for (ushort i = 0; i < crcTable.Length; i++)
            {
                ushort crc = 0;
                var c = i;

                for (byte j = 0; j < 8; j++)
                {
                    // For each of the 8 bits, least significant first, the polynomial is applied
                    // when the low bits of crc and the input differ.
                    if (((crc ^ c) & 0x0001) != 0)
                    {
                        crc = (ushort)((crc >> 1) ^ 0xa001);
                    }
                    else
                    {
                        crc = (ushort)(crc >> 1);
                    }

                    // The input byte is shifted along with crc so the next loop step tests its
                    // next bit.
                    c = (ushort)(c >> 1);
                }

                crcTable[i] = crc;
            }
        }

        /// <summary>
        /// Returns the 16-bit CRC as an int in the range 0 to 65535; an empty array gives 0 because
        /// the initial value is 0.
        /// </summary>
        public static int ComputeHash(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            // The register starts at zero and is not inverted at the end, so leading zero bytes
            // leave the result unchanged.
            ushort crc = 0;

            // ReSharper disable once ForCanBeConvertedToForeach
            // ReSharper disable once LoopCanBeConvertedToQuery
            for (var i = 0; i < bytes.Length; ++i)
            {
                // Casting to byte keeps only the low 8 bits of crc XOR the input byte, which is
                // the table index.
                var index = (byte)(crc ^ bytes[i]);
                // Shifting right by 8 drops the byte just processed, and the table entry folds its
                // effect into the remaining bits.
                crc = (ushort)((crc >> 8) ^ crcTable[index]);
            }

            return crc;
        }

        public static byte[] ComputeHashBytes(byte[] bytes)
        {
            var hash = ComputeHash(bytes);
            // BitConverter uses the machine's byte order, so on little-endian hosts the low CRC
            // byte comes first.
            return BitConverter.GetBytes((ushort)hash);
        }
    }
}
