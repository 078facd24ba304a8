/*
 * Parses an XML document into three observable lists: textures, fonts and a tree of scenes.
 * LoadFromXmlData empties the lists and loads the text with line info. It then picks three
 * top-level sections by their Header attribute and hands each section's child elements to a
 * builder. The texture, font and scene builders all use HandleProperties to turn a Properties
 * element into name/value pairs tagged with source line numbers. HandleScene calls itself to build
 * nested child scenes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using M10Structure2.Contents.Containers;
using M10Structure2.Contents.Containers.Scenes;
using M10Structure2.Contents.Properties;
using Utilities;

namespace M10Structure2
{
    /// <summary>
    /// Exposes the loaded lists as bindable properties and raises PropertyChanged only when a whole
    /// list is replaced through a setter.
    /// </summary>
    public class M10File : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields are set through the public setters in the constructor, so none of the
        /// lists is null after construction.
        /// </summary>
        private ThreadSafeObservableCollection<FxScene> _Scenes;
        private ThreadSafeObservableCollection<FxTexture> _Textures;
        private ThreadSafeObservableCollection<FxFont> _Fonts;

        public M10File()
        {
            Scenes = new ThreadSafeObservableCollection<FxScene>();
            Textures = new ThreadSafeObservableCollection<FxTexture>();
            Fonts = new ThreadSafeObservableCollection<FxFont>();
        }

        /// <summary>
        /// LoadFromXmlData reuses the existing list through Clear and Add instead of this setter,
        /// so loading raises no PropertyChanged for Scenes, Textures or Fonts.
        /// </summary>
        public ThreadSafeObservableCollection<FxScene> Scenes
        {
            get { return _Scenes; }
            set
            {
                _Scenes = value;
                PropertyChange(nameof(Scenes));
            }
        }

        public ThreadSafeObservableCollection<FxTexture> Textures
        {
            get { return _Textures; }
            set
            {
                _Textures = value;
                PropertyChange(nameof(Textures));
            }
        }

        public ThreadSafeObservableCollection<FxFont> Fonts
        {
            get { return _Fonts; }
            set
            {
                _Fonts = value;
                PropertyChange(nameof(Fonts));
            }
        }

        /// <summary>
        /// Replaces the current contents with those parsed from xmlData; texture, font and scene
        /// sections are read in that order.
        /// </summary>
        public void LoadFromXmlData(string xmlData)
        {
            // Clearing comes before parsing, so if the XML fails to parse, the lists are left
            // empty rather than holding old data.
            Scenes.Clear();
            Textures.Clear();
            Fonts.Clear();

            // DTDs are parsed but no external resource is resolved, entity expansion is capped at
            // 10,000,000 characters, and whitespace-only nodes are dropped so Elements() sees only
            // real content.
            var readerSettings = new XmlReaderSettings
            {
                DtdProcessing = DtdProcessing.Parse,
                XmlResolver = null,
                IgnoreWhitespace = true,
                MaxCharactersFromEntities = 10000000
            };
            XDocument parsedData;
            // SetLineInfo is what makes the later GetLineNumber calls return real positions;
            // without it every LineNumber would be 0.
            using (var reader = XmlReader.Create(new StringReader(xmlData), readerSettings))
                parsedData = XDocument.Load(reader, LoadOptions.SetLineInfo);
            var rootElement = parsedData.Root;
            // Without a root element, the method stops with all three lists left empty.
            if (rootElement == null)
                return;

            // Handle texture list
            var textureList = rootElement
                .Elements()
                .First(e => e.Attribute("Header").Value == "0x72aa706b")
                .Element("Childs");

            // Handle font list
            var fontList = rootElement
                .Elements()
                .First(e => e.Attribute("Header").Value == "0x150a8d11")
                .Element("Childs");

            // Handle scenes
            var scenelist = rootElement
                .Elements()
                .First(e => e.Attribute("Header").Value == "0xdc10c5e")
                .Element("Childs");

            // A list is null when its section has no Childs element, and that kind of item is then
            // skipped.
            if (textureList != null)
            {
                foreach (var textureElement in textureList.Elements())
                {
                    var fxTexture = HandleTexture(textureElement);
                    if (fxTexture != null)
                        Textures.Add(fxTexture);
                }
            }

            if (fontList != null)
            {
                foreach (var fontElement in fontList.Elements())
                {
                    var fxFont = HandleFont(fontElement);
                    if (fxFont != null)
                        Fonts.Add(fxFont);
                }
            }

            if (scenelist != null)
            {
                foreach (var sceneElement in scenelist.Elements())
                {
                    var fxScene = HandleScene(sceneElement);
                    if (fxScene != null)
                        Scenes.Add(fxScene);
                }
            }

        }

        /// <summary>
        /// Builds a texture from its Properties element and records the element's line so later
        /// messages can point back into the source.
        /// </summary>
        private FxTexture HandleTexture(XElement textureElement)
        {
            FxTexture texture = new FxTexture { LineNumber = textureElement.GetLineNumber() };

            // Add properties
            IEnumerable<FxProperty> textureProperties = HandleProperties(textureElement.Element("Properties"));
            foreach (FxProperty textureProperty in textureProperties)
                texture.Properties.Add(textureProperty);

            return texture;
        }

        private FxFont HandleFont(XElement fontElement)
        {
            FxFont font = new FxFont { LineNumber = fontElement.GetLineNumber() };

            // Add properties
            IEnumerable<FxProperty> fontProperties = HandleProperties(fontElement.Element("Properties"));
            foreach (FxProperty fontProperty in fontProperties)
                font.Properties.Add(fontProperty);

            return font;
        }

        /// <summary>
        /// The element name picks the scene subclass, so a tag such as "FxPatch9Image" becomes an
        /// FxDynamicImage and any unlisted tag becomes a plain FxScene.
        /// </summary>
        private FxScene HandleScene(XElement sceneElement)
        {
            FxScene scene;
            String s = sceneElement.Name.ToString();

            // Different types of scenes inherit from the base scene class
            switch (s)
            {
                case "FxTimeLine":
                    scene = new FxTimeLine { LineNumber = sceneElement.GetLineNumber() };
                    break;
                case "FxTextLabel":
                    scene = new FxTextLabel { LineNumber = sceneElement.GetLineNumber() };
                    break;
                case "FxHitbox":
                    scene = new FxHitbox { LineNumber = sceneElement.GetLineNumber() };
                    break;
                case "FxDynamicImage":
                case "FxDynamicImage2":
                case "FxPatch9Image":
                    scene = new FxDynamicImage { LineNumber = sceneElement.GetLineNumber() };
                    break;
                default:
                    scene = new FxScene { LineNumber = sceneElement.GetLineNumber() };
                    break;
            }

            // Getting the name of the scene
            var name = sceneElement.Attribute("Name");
            // A scene without a Name attribute is dropped, and so is its whole subtree, because
            // its children are never visited.
            if (name == null)
                return null;
            scene.Name = name.Value;

            // Handle list of properties of the scene
            IEnumerable<FxProperty> sceneProperties = HandleProperties(sceneElement.Element("Properties"));
            foreach (FxProperty sceneProperty in sceneProperties)
                scene.Properties.Add(sceneProperty);

            // Handle child scenes
            var childs = sceneElement.Element("Childs");
            // Child scenes are built depth-first by recursion, so the scene tree mirrors the XML
            // nesting and keeps the document order.
            if (childs != null)
            {
                foreach (var childScene in childs.Elements())
                {
                    var fxScene = HandleScene(childScene);
                    if (fxScene != null)
                        scene.Childs.Add(fxScene);
                }
            }

            return scene;
        }

        /// <summary>
        /// Collects properties in document order and keeps duplicate names as separate entries.
        /// </summary>
        private IEnumerable<FxProperty> HandleProperties(XElement propertiesElement)
        {
            List<FxProperty> propertyList = new List<FxProperty>();

            // Loop over all children of the properties element
            foreach (var propertyElement in propertiesElement.Elements())
            {
                var currentPropertyName = propertyElement.Attribute("Name");
                // XElement.Value joins all descendant text, so a property holding nested elements
                // gets their combined text.
                var currentPropertyValue = propertyElement.Value;

                // Make sure that the element has a name and value
                if (currentPropertyName != null && !String.IsNullOrEmpty(currentPropertyName.Value) && !String.IsNullOrEmpty(currentPropertyValue))
                {
                    var currentProperty = new FxProperty { Name = currentPropertyName.Value, Value = currentPropertyValue, LineNumber = propertyElement.GetLineNumber() };
                    propertyList.Add(currentProperty);
                }
            }
            return propertyList;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name, and does nothing when there are no
        /// subscribers.
        /// </summary>
        private void PropertyChange(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
