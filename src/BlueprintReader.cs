/*
 * Extracts bytes carried in the least significant bits of a PNG's pixel samples, read row by row
 * through Pngcs; Dispose ends the PNG reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Hjg.Pngcs;

public class BlueprintReader : IDisposable {

    private MemoryStream memoryStream;
    private PngReader pngr;

    public BlueprintReader(string filePath) {
        this.pngr = FileHelper.CreatePngReader(filePath);
    }

    public BlueprintReader(Stream stream) {
        this.pngr = new PngReader(stream);
    }

    public IEnumerable<byte> readNextByte() {
        int bitIndex = 0;
        int byteIndex = 0;

        int text = 0;

        int channels = pngr.ImgInfo.Channels;
        for(int row = 0; row < pngr.ImgInfo.Rows; ++row) {
            var l1 = pngr.ReadRowInt(row);


            // Each pixel contributes its first four samples, found at the column times the channel
            // count, filling each byte from bit 0 upward; eight samples make one byte.
            for(int column = 0; column < pngr.ImgInfo.Cols; ++column) {

                //I know, these variables neither have a good name and probably should be inlined...
                for(int color = 0; color < 4; ++color) {

                    int longg = l1.Scanline[column * channels + color] & 1;
                    // Sets bit bitIndex of text to longg: for 1, -1 is all ones and the XOR turns
                    // the bit on; for 0, the XOR turns off a bit that is set.
                    text ^= (-longg ^ text) & (1 << bitIndex);
                    bitIndex++;

                    if(bitIndex >= 8) {
                        yield return (byte) text;
                        bitIndex = 0;
                        text = 0;

                        byteIndex++;
                    }
                }
            }
        }
    }

    public void Dispose() {
        pngr.End();
    }
}
