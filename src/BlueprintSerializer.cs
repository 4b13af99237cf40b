/*
 * Turns a list of serialized park objects into a blueprint payload and hides it in the low bits of
 * a PNG image. getSerialized fills a header with version stamps, costs and the banner textures in
 * use. It writes the header, the textures and each object as JSON lines through gzip, then wraps
 * the gzip bytes in a small binary frame with their length and MD5. save renders a new screenshot,
 * composites it between a background and a foreground image, and embeds the payload. update embeds
 * a fresh payload into an existing blueprint PNG and keeps its pixels. Both register the written
 * file and can push it to Steam cloud storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.GZip;
using MiniJSON;
using Parkitect.UI;
using Steamworks;
using UnityEngine;

public class BlueprintSerializer {
    /// <summary>
    /// The payload capacity is derived from these dimensions: 4 bits per pixel.
    /// </summary>
    public const int blueprintWidth = 512;
    public const int blueprintHeight = 512;
    
    private List<SerializedMonoBehaviour> serializedObjects;
    private string name;
    /// <summary>
    /// Stays null until getSerialized creates one. A header passed to the constructor keeps its
    /// name, date and manufacturer, and only the fields set in updateBlueprintHeader change.
    /// </summary>
    private BlueprintHeader blueprintHeader;

    public BlueprintSerializer(List<SerializedMonoBehaviour> serializedObjects, string name, BlueprintHeader blueprintHeader = null) {
        this.serializedObjects = serializedObjects;
        this.name = name;
        this.blueprintHeader = blueprintHeader;
    }

    private void updateBlueprintHeader(BlueprintHeader blueprintHeader, out ImageBannerTextures imageBannerTextures) {
        // Stamped with fixed values on every call, and costs are reset to zero before being summed
        // again below.
        blueprintHeader.savegameVersion = 55;
        blueprintHeader.gameVersion = 167;
        blueprintHeader.gameVersionName = "Version 1.9d";

        blueprintHeader.approximateCost = 0;
        blueprintHeader.approximateCostWithoutDeco = 0;

        imageBannerTextures = new ImageBannerTextures();

        foreach (var serializedObject in serializedObjects) {
            if (!serializedObject.canBeSerialized()) {
                continue;
            }

            if(serializedObject is BuildableObject) {
                var buildableObject =(serializedObject as BuildableObject);
                var money = buildableObject.getRealPrice();
                blueprintHeader.approximateCost += money;
                // approximateCostWithoutDeco leaves out deco, paths, path attachments, shops and
                // utility buildings. The full price of every BuildableObject still goes into
                // approximateCost.
                if(!(serializedObject is Deco || serializedObject is Path || serializedObject is PathAttachment || serializedObject is Shop || serializedObject is UtilityBuilding)) {
                    blueprintHeader.approximateCostWithoutDeco += money;
                }
                
                ImageBanner imageBanner = serializedObject as ImageBanner;
                if(imageBanner != null && imageBanner.TextureHash != null) {
                    // This continue also skips addSerializedObject, so such a banner is counted in
                    // the cost but not listed in the header.
                    if(!GameController.Instance.park.imageBannerTextures.containsTexture(imageBanner.TextureHash)) {
                        // prevent blueprints with more textures than a savegame
                        continue;
                    }
                    
                    // The JPEG bytes are added and then a use is counted for this hash. Banners
                    // that share one hash share one texture entry.
                    imageBannerTextures.addTextureJpegBytesOnly(GameController.Instance.park.imageBannerTextures.textureBytes[imageBanner.TextureHash]);
                    imageBannerTextures.IncrementTextureUse(imageBanner.TextureHash);
                }
            }

            blueprintHeader.addSerializedObject(serializedObject);
        }
    }

    public byte[] getSerialized() {
        SerializationContext serializationContext = new SerializationContext(SerializationContext.Context.Blueprint);
        
        if (this.blueprintHeader == null) {
            this.blueprintHeader = new BlueprintHeader();
            this.blueprintHeader.name = this.name;
            this.blueprintHeader.date = DateTime.Now.Ticks;
            this.blueprintHeader.manufacturerName = Settings.Instance.blueprintManufacturerName;
        }

        ImageBannerTextures imageBannerTextures;
        
        this.updateBlueprintHeader(this.blueprintHeader, out imageBannerTextures);

        byte[] bytes;
        using (var ms = new MemoryStream()){
            // One JSON document per line inside the gzip stream. The header comes first, then the
            // texture list only when it is non-empty, then each serializable object. A reader
            // cannot assume the second line is textures.
            using (var sw = new StreamWriter(new GZipOutputStream((ms)))) {
                sw.WriteLine(Json.Serialize(Serializer.serialize(serializationContext, this.blueprintHeader)));
                if (imageBannerTextures.textureBytes != null && imageBannerTextures.textureBytes.Count > 0) {
                    sw.WriteLine(Json.Serialize(Serializer.serialize(serializationContext, imageBannerTextures)));
                }
                for (int i = 0; i < serializedObjects.Count; i++) {
                    SerializedMonoBehaviour serializedObject = serializedObjects[i];
                    if (!serializedObject.canBeSerialized()) {
                        continue;
                    }

                    sw.WriteLine(serializedObject.getJSONString(serializationContext));
                }
            }

            bytes = ms.ToArray();
        }

        // The length and the MD5 both describe the gzipped bytes, not the uncompressed JSON.
        uint length = (uint)bytes.Length;

        byte compressionLevel = 1;
        byte[] md5;
        using (MD5 md5Hash = System.Security.Cryptography.MD5.Create()) {
            md5 = md5Hash.ComputeHash(bytes);
        }

        using (var ms = new MemoryStream()){
            using (var writer = new BinaryWriter(ms)) {
                // Frame layout: the bytes 'S' and 'M', one byte for the compression level, a
                // 4-byte little-endian length, a 16-byte MD5, then the payload. This makes 23
                // bytes before the data.
                writer.Write((byte)'S');
                writer.Write((byte)'M');

                writer.Write(compressionLevel); // compression level
                writer.Write(length); // length
                writer.Write(md5); // md5
                writer.Write(bytes); // serialized bytes;
            }

            return ms.ToArray();
        }
    }

    /// <summary>
    /// Re-embeds a newly serialized payload into the PNG already at filePath, keeping its image.
    /// The file is first copied to a temp path, because the writer overwrites filePath while rows
    /// are still read from the copy.
    /// </summary>
    public BlueprintFile update(string filePath, bool cloudSync, AbstractGameContent.ContentSource contentSource) {
        byte[] blueprint = getSerialized();
        
        Debug.Log("total blueprint: " + (blueprint.Length / 1024) + " kb, " + (blueprint.Length * 8) + " bit");

        SaveLog.Write(SaveLog.Initiator.MANUAL, SaveLog.Action.WRITE, filePath);

        string tempImagePath = GameController.blueprintsPath+"/temp_parkitect_bp.png";

        System.IO.File.Copy(filePath, tempImagePath, true);
        var reader = Hjg.Pngcs.FileHelper.CreatePngReader(tempImagePath);

        var writer = Hjg.Pngcs.FileHelper.CreatePngWriter(filePath, reader.ImgInfo, true);

        int copyActionFirst = Hjg.Pngcs.Chunks.ChunkCopyBehaviour.COPY_ALL_SAFE;

        writer.CopyChunksFirst(reader, copyActionFirst);

        int channels = reader.ImgInfo.Channels;
        int byteIndex = 0;
        int bitIndex = 0;

        // The pixel rows are kept as they are, and only their lowest bits carry the payload.
        // Pixels after the payload ends keep their old low bits.
        for (int i = 0; i < reader.ImgInfo.Rows; i++) {
            var line = reader.ReadRowInt(i);
            for (int cols = 0; cols < reader.ImgInfo.Cols; cols++) {
                this.writeBytes(line, channels, cols, blueprint, ref byteIndex, ref bitIndex);
            }

            writer.WriteRow(line, i);
		}

        Debug.Log("wrote " + (byteIndex * 8 + bitIndex) + " bit");

        writer.CopyChunksLast(reader, copyActionFirst);

		writer.End();
		reader.End();
        
        // Cloud upload here depends on both Steam being initialized and the cloudSync flag. save
        // checks only the former.
        if(SteamManager.Initialized && cloudSync) {
            var data = System.IO.File.ReadAllBytes(filePath);
            SteamRemoteStorage.FileWriteAsync(System.IO.Path.GetFileName(filePath), data, (uint)data.Length);
        }

        System.IO.File.Delete(tempImagePath);
        return BlueprintManager.Instance.registerFile(filePath, contentSource);
    }
   
    public BlueprintFile save(string filePath) {
        byte[] blueprint = getSerialized();
        
        Debug.Log("total blueprint: "+(blueprint.Length/1024)+" kb, "+(blueprint.Length*8)+" bit");
        
        SaveLog.Write(SaveLog.Initiator.MANUAL, SaveLog.Action.WRITE, filePath);

        // A fresh screenshot camera is created for this one capture and destroyed right after it.
        BlueprintScreenshotCamera screenshotCamera = UnityEngine.Object.Instantiate(ScriptableSingleton<AssetManager>.Instance.blueprintScreenshotCameraGO);
        List<GameObject> broadcasterChildren = new List<GameObject>();
        foreach (SerializedMonoBehaviour serializedObject in this.serializedObjects) {
            broadcasterChildren.Add(serializedObject.gameObject);
        }

        // The screenshot is made at the blueprint size. The overlay images below are read row by
        // row with the same index and channel stride, so they are expected to match it.
        Texture2D screenshot = screenshotCamera.takeScreenshot(BlueprintSerializer.blueprintWidth, BlueprintSerializer.blueprintHeight, broadcasterChildren.ToArray());


        UnityEngine.Object.Destroy(screenshotCamera.gameObject);

        string tempImagePath = GameController.blueprintsPath+"/temp_parkitect_bp.png";

        File.WriteAllBytes(tempImagePath, screenshot.EncodeToPNG());

        UnityEngine.Object.Destroy(screenshot);

        // Both overlays are read with row indices that match the screenshot. The background goes
        // under the screenshot and the foreground goes over the result.
        var background = Hjg.Pngcs.FileHelper.CreatePngReader(System.IO.Path.Combine(Application.streamingAssetsPath, "designsave_bg.png"));
        var foreground = Hjg.Pngcs.FileHelper.CreatePngReader(System.IO.Path.Combine(Application.streamingAssetsPath, "designsave_fg.png"));
        var reader = Hjg.Pngcs.FileHelper.CreatePngReader(tempImagePath);
        var writer = Hjg.Pngcs.FileHelper.CreatePngWriter(filePath, reader.ImgInfo, true);

        int copyActionFirst = Hjg.Pngcs.Chunks.ChunkCopyBehaviour.COPY_ALL_SAFE;

        writer.CopyChunksFirst(reader, copyActionFirst);

        int channels = reader.ImgInfo.Channels;

        int byteIndex = 0;
        int bitIndex = 0;

        for (int i = 0; i < reader.ImgInfo.Rows; i++) {
            var line = reader.ReadRowInt(i);
            var bgImageLine = background.ReadRowInt(i);
            var fgImageLine = foreground.ReadRowInt(i);
			for (var cols = 0; cols < reader.ImgInfo.Cols; cols++) {
                // composite screenshot over background, then foreground over the result

                var alphaBG = line.Scanline[cols * channels + 3] / 255.0f;
                // Despite the names, alphaBG here holds the screenshot alpha and alphaFg holds the
                // background alpha. This first pass is the standard over operator: outA = sA +
                // bA(1 - sA), and colour = (sC*sA + bC*bA(1 - sA)) / outA.
                var alphaFg = bgImageLine.Scanline[cols * channels + 3] / 255.0f;
                var alphaOut = alphaBG + alphaFg * (1 - alphaBG);

                for (int p = 0; p < 3; p++) {
                    line.Scanline[cols * channels + p] =
                        Mathf.RoundToInt((line.Scanline[cols * channels + p] * alphaBG +
                                          bgImageLine.Scanline[cols * channels + p] * alphaFg * (1 - alphaBG)) /
                                         alphaOut);
                }

                // Second pass puts the foreground over the first result. For example, a background
                // alpha of 1 under the screenshot gives 1, and a foreground alpha of 0.5 then
                // yields outA = 0.5 + 1*0.5 = 1 and colour = fg*0.5 + prev*0.5.
                alphaBG = fgImageLine.Scanline[cols * channels + 3] / 255.0f;
                alphaFg = alphaOut;
                alphaOut = alphaBG + alphaFg * (1 - alphaBG);

                line.Scanline[cols * channels + 3] =
                    Mathf.RoundToInt(alphaOut * 255);

                for (int p = 0; p < 3; p++) {
                    line.Scanline[cols * channels + p] =
                        Mathf.RoundToInt((fgImageLine.Scanline[cols * channels + p] * alphaBG +
                                          line.Scanline[cols * channels + p] * alphaFg * (1 - alphaBG)) /
                                         alphaOut);
                }

                // Embedding happens after compositing, so the low bit of all four final channels,
                // alpha included, holds payload bits.
                this.writeBytes(line, channels, cols, blueprint, ref byteIndex, ref bitIndex);
            }
			
            writer.WriteRow(line, i);
		}
        
        Debug.Log("wrote "+(byteIndex*8+bitIndex)+" bit");

        writer.CopyChunksLast(reader, copyActionFirst);

		writer.End();
		reader.End();

        // Here the upload depends only on Steam being initialized.
        if(SteamManager.Initialized) {
            var data = System.IO.File.ReadAllBytes(filePath);
            SteamRemoteStorage.FileWriteAsync(System.IO.Path.GetFileName(filePath), data, (uint)data.Length);
        }

        File.Delete(tempImagePath);
        return BlueprintManager.Instance.registerFile(filePath, AbstractGameContent.ContentSource.USER_CREATED);
    }
#region bit packing

    /// <summary>
    /// Writes up to 4 payload bits, one into the lowest bit of each of the first four channels of
    /// the pixel at offset. Bits are taken from the lowest first in each byte, so two pixels carry
    /// one byte.
    /// </summary>
    private void writeBytes(Hjg.Pngcs.ImageLine l1, int channels, int offset, byte[] blueprint,
        ref int byteIndex, ref int bitIndex) {
        if (byteIndex < blueprint.Length) {
            for (int i = 0; i < 4; i++) {
                int value = l1.Scanline[offset * channels + i];
                int bit = (blueprint[byteIndex] >> bitIndex) & 1;
                // Sets the lowest bit of value to bit. For example, with value 200 and bit 1: -1 ^
                // 200 is odd, &1 gives 1, and 200 ^ 1 = 201. With bit 0 and value 201 the result
                // is 200.
                value ^= (-bit ^ value) & 1; // value with bit inserted
                l1.Scanline[offset * channels + i] = value;

                bitIndex++;
                if (bitIndex >= 8) {
                    bitIndex = 0;
                    byteIndex++;
                    // Stops mid-pixel once the last byte is used up. The call guard above then
                    // leaves every later pixel untouched.
                    if (byteIndex >= blueprint.Length) break;
                }
            }
        }
    }

    public static long getAvailableBitsCount() {
        // 512 * 512 * 4 = 1,048,576 bits, or 131,072 bytes including the 23-byte frame. The 4L
        // keeps the product in long arithmetic.
        return BlueprintSerializer.blueprintWidth * BlueprintSerializer.blueprintHeight * 4L;
    }
#endregion

}
