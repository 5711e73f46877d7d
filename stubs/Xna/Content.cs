// Stand-in for the XNA Framework 3.1 content loading (no content pipeline or registry package here):
// a texture from name.png (its size read from the PNG header), a font from its name.spritefont
// descriptor, a sound effect from name.wav. Each asset is loaded once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Content {
    public class ContentLoadException : Exception {
        public ContentLoadException(string message)
            : base(message) {
        }
    }

    public class ContentManager {
        private Dictionary<string, object> loaded = new Dictionary<string, object>();

        /// <summary>
        /// Relative to the program's folder.
        /// </summary>
        public string RootDirectory { get; set; }

        public ContentManager(IServiceProvider serviceProvider) {
            RootDirectory = "";
        }

        public T Load<T>(string assetName) {
            object asset;
            if (!loaded.TryGetValue(assetName, out asset)) {
                string path = Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName.Replace('\\', Path.DirectorySeparatorChar));
                asset = Read(typeof(T), path, Path.GetFileName(path));
                loaded.Add(assetName, asset);
            }
            return (T)asset;
        }

        private static object Read(Type type, string path, string name) {
            string file = path + (type == typeof(Texture2D) ? ".png" : type == typeof(SpriteFont) ? ".spritefont" : ".wav");
            if (!File.Exists(file)) {
                throw new ContentLoadException("Error loading \"" + file + "\". File not found.");
            }
            if (type == typeof(Texture2D)) {
                // The PNG header holds the width and height as big-endian integers at bytes 16 and 20.
                byte[] header = new byte[24];
                using (FileStream stream = File.OpenRead(file)) {
                    stream.ReadExactly(header, 0, 24);
                }
                Texture2D texture = new Texture2D(null, ReadBigEndian(header, 16), ReadBigEndian(header, 20));
                texture.Name = name;
                return texture;
            }
            if (type == typeof(SpriteFont)) {
                XElement asset = XDocument.Load(file).Root.Element("Asset");
                return new SpriteFont((float)asset.Element("Size"), (float)asset.Element("Spacing"));
            }
            return new SoundEffect();
        }

        private static int ReadBigEndian(byte[] bytes, int offset) {
            return (bytes[offset] << 24) | (bytes[offset + 1] << 16) | (bytes[offset + 2] << 8) | bytes[offset + 3];
        }
    }
}
