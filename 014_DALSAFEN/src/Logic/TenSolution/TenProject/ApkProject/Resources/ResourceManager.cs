/*
 * Builds an in-memory index of an Android project's resources under DataPath/res and keeps the
 * public.xml ID table in step with it. Initialize clears every collection. It then reads each
 * values file and the anim, color and drawable folders into one name-keyed dictionary per resource
 * type. Last, it parses public.xml and links each entry to a loaded resource where its type maps
 * to a dictionary. Callers can then list resources without a public ID, assign new IDs, delete IDs
 * and write the table back. Writing rebuilds public.xml from PublicIDs and then reruns Initialize;
 * the CanGeneratePublicXml flag, set while loading, blocks that write when the loaded table was
 * incomplete.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using LogFramework;
using Utilities;
using DALSAFEN.Logic.Base;
using DALSAFEN.Windows.MainWindow.ViewModel;

namespace DALSAFEN.Logic.TenSolution.TenProject.ApkProject.Resources
{
    /// <summary>
    /// A class which holds all resources from a project.
    /// </summary>
    public class ResourceManager : MainBaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// Project data folder, copied once from the project in the constructor; the res folder is
        /// looked up beneath it on every Initialize.
        /// </summary>
        private readonly string DataPath;
        /// <summary>
        /// Used here only to put the project name into log messages when res or values is missing.
        /// </summary>
        private readonly ApkProjectViewModel ParentProject;

        /// <summary>
        /// Gate for writing public.xml. LoadPublicIDs sets it true, then clears it on any entry it
        /// cannot carry over, and the catch in Initialize clears it too. A rewrite is built from
        /// PublicIDs alone, so it must not run after entries were skipped while loading.
        /// </summary>
        private bool CanGeneratePublicXml;
        /// <summary>
        /// Set by Initialize before any loader runs; the anim, color and drawable loaders scan
        /// folders below it.
        /// </summary>
        private string ResPath;
        /// <summary>
        /// Also set by Initialize, and every loader builds its file path from it, so the loaders
        /// only work after Initialize has passed both directory checks.
        /// </summary>
        private string ValuesPath;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// One dictionary per resource type, keyed by resource name. Loaders skip and log a second
        /// entry whose name is already present, so the first one read wins.
        /// </summary>
        public Dictionary<string, ResourceObject> ArrayResources { get; private set; }
        public Dictionary<string, ResourceObject> AnimationResources { get; private set; }
        public Dictionary<string, ResourceObject> BoolResources { get; private set; }
        public Dictionary<string, ResourceObject> ColorResources { get; private set; }
        public Dictionary<string, ResourceObject> DimensionResources { get; private set; }
        /// <summary>
        /// Drawables map a name to a list because the same name can come from drawables.xml and
        /// from several drawable folders, with one object per element or file; no duplicate warning
        /// is raised for them.
        /// </summary>
        public Dictionary<string, List<ResourceObject>> DrawableResources { get; private set; }
        public Dictionary<string, ResourceObject> IntegerResources { get; private set; }
        public Dictionary<string, ResourceObject> PluralResources { get; private set; }
        public Dictionary<string, ResourceObject> StringResources { get; private set; }
        public Dictionary<string, ResourceObject> StyleResources { get; private set; }

        /// <summary>
        /// Path of values/public.xml, set only when LoadPublicIDs finds that file;
        /// GeneratePublicXmlAndSave writes back to this path.
        /// </summary>
        public string PublicXmlPath { get; private set; }
        /// <summary>
        /// Entries parsed from public.xml, plus those added by AddResourceToPublicXml, minus those
        /// removed by DeletePublicID; these edits live only in memory until the file is rewritten.
        /// </summary>
        public List<PublicResourceID> PublicIDs { get; private set; }

        #endregion Public Properties

        #region Contructor

        /// <summary>
        /// Only creates empty collections; nothing is read from disk until Initialize runs.
        /// </summary>
        public ResourceManager(ApkProjectViewModel apkProject, MainViewModel mainViewModel) : base(mainViewModel)
        {
            this.ParentProject = apkProject;
            this.DataPath = apkProject.DataPath;

            this.ArrayResources = new Dictionary<string, ResourceObject>();
            this.AnimationResources = new Dictionary<string, ResourceObject>();
            this.BoolResources = new Dictionary<string, ResourceObject>();
            this.ColorResources = new Dictionary<string, ResourceObject>();
            this.DimensionResources = new Dictionary<string, ResourceObject>();
            this.DrawableResources = new Dictionary<string, List<ResourceObject>>();
            this.IntegerResources = new Dictionary<string, ResourceObject>();
            this.PluralResources = new Dictionary<string, ResourceObject>();
            this.StringResources = new Dictionary<string, ResourceObject>();
            this.StyleResources = new Dictionary<string, ResourceObject>();

            this.PublicIDs = new List<PublicResourceID>();
        }

        #endregion Contructor

        #region Public Methods

        /// <summary>
        /// Can run repeatedly. Each run starts by clearing every dictionary and PublicIDs, so
        /// in-memory public ID edits that were not yet written to public.xml are lost.
        /// </summary>
        public override void Initialize()
        {
            //Clear lists..
            this.ArrayResources.Clear();
            this.AnimationResources.Clear();
            this.BoolResources.Clear();
            this.ColorResources.Clear();
            this.DimensionResources.Clear();
            this.DrawableResources.Clear();
            this.IntegerResources.Clear();
            this.PluralResources.Clear();
            this.StringResources.Clear();
            this.StyleResources.Clear();
            this.PublicIDs.Clear();

            // Any parse error in one file stops the loaders after it, leaving later dictionaries
            // empty; it is logged as a warning, not thrown, and public.xml is then not rewritten
            // from what was loaded.
            try
            {
                //Find paths..
                var resPath = Path.Combine(this.DataPath, "res");
                this.ResPath = resPath;

                // Returning here or at the values check skips every loader, so all collections
                // stay empty and PublicIDs is not reloaded.
                if (Directory.Exists(resPath) == false)
                {
                    Logger.LogWarning($"Can't find res directory! Project: {this.ParentProject.ProjectName}");
                    return;
                }

                var valuesPath = Path.Combine(resPath, "values");
                this.ValuesPath = valuesPath;

                if (Directory.Exists(valuesPath) == false)
                {
                    Logger.LogWarning($"Can't find values directory! Project: {this.ParentProject.ProjectName}");
                    return;
                }

                LoadArrayResources();
                LoadAnimationResources();
                LoadBoolResources();
                LoadColorResources();
                LoadDimensionResources();
                LoadDrawableResources();
                LoadIntegerResources();
                LoadPluralResources();
                LoadStringResources();
                LoadStyleResources();

                // Must come after the other loaders, because each public entry looks up its
                // resource object in the dictionaries they fill.
                LoadPublicIDs();
            }
            catch (Exception ex)
            {
                this.CanGeneratePublicXml = false;
                Logger.LogWarning($"Error while analysing resources. Exception: {ex.Message}");
            }
        }

        #endregion Public Methods

        #region Loading Resources

        /// <summary>
        /// Reads values/arrays.xml into content-less entries that record the source file and the
        /// element's line.
        /// </summary>
        private void LoadArrayResources()
        {
            //Path..
            var filePath = Path.Combine(this.ValuesPath, "arrays.xml");

            if (File.Exists(filePath) == false)
            {
                Logger.LogDebug("No arrays.xml available.");
                return;
            }

            // load xml
            var xmlDoc = XDocument.Load(filePath, LoadOptions.SetLineInfo);
            // The load above keeps line positions (SetLineInfo), so each element's line number can
            // be stored with its entry; a document without a root element ends this loader with a
            // warning.
            var root = xmlDoc.Root;
            if (root == null)
            {
                Logger.LogWarning("Broken arrays.xml! Missing root node.");
                return;
            }

            //Elements..
            var elements = root.Elements();
            foreach (var element in elements)
            {
                // Contains matches any local name with "array" in it, so array, string-array and
                // integer-array elements all count, and other tags are passed over silently.
                if (element.Name.LocalName.Contains("array") == false) continue; //Null on some weird commented out arrays..
                var nameAttribute = element.Attribute("name");

                // Name is required..
                if (nameAttribute == null)
                {
                    Logger.LogWarning("Broken arrays.xml! Missing name attribute.");
                    continue;
                }
                // The name attribute text is the dictionary key as is, with no trimming or case
                // folding, so names differing only in case are separate entries.
                var name = nameAttribute.Value;

                //Name duplicate..
                if (this.ArrayResources.ContainsKey(name))
                {
                    Logger.LogWarning($"Broken arrays.xml! Duplicate name: {name}");
                    continue;
                }

                //Add..
                this.ArrayResources.Add(name, new ResourceObject(name, null, filePath, ResourceType.Array, element.GetLineNumber()));
            }
        }

        /// <summary>
        /// Combines two sources: named elements in values/anims.xml, then every .xml file under
        /// res/anim and its subfolders. A folder file is named by its file name without extension,
        /// carries its own path and line -1, and is skipped with a warning when that name is
        /// already taken, so anims.xml entries take precedence.
        /// </summary>
        private void LoadAnimationResources()
        {
            //Path..
            var filePath = Path.Combine(this.ValuesPath, "anims.xml");

            //anims.xml is optional, it's used often for extra animations only..
            if (File.Exists(filePath))
            {
                // load xml
                var xmlDoc = XDocument.Load(filePath, LoadOptions.SetLineInfo);
                var root = xmlDoc.Root;
                // A missing root returns from the whole method, so the res/anim folder is not
                // scanned in that case.
                if (root == null)
                {
                    Logger.LogWarning("Broken animations.xml! Missing root node.");
                    return;
                }

                //Elements..
                var elements = root.Elements();
                // Unlike the arrays loader, no tag filter applies; any child element with a name
                // attribute is taken.
                foreach (var element in elements)
                {
                    var nameAttribute = element.Attribute("name");

                    // Name is required..
                    if (nameAttribute == null)
                    {
                        Logger.LogWarning("Broken animations.xml! Missing name attribute.");
                        continue;
                    }
                    var name = nameAttribute.Value;

                    //Name duplicate..
                    if (this.AnimationResources.ContainsKey(name))
                    {
                        Logger.LogWarning($"Broken animations.xml! Duplicate name: {name}");
                        continue;
                    }

                    //Add..
                    this.AnimationResources.Add(name, new ResourceObject(name, null, filePath, ResourceType.Anim, element.GetLineNumber()));
                }
            }
            else
            {
                Logger.LogDebug("No animations.xml available.");
            }

            //There's also a "/res/anim/" folder where some animations can be found, add them as well..
            var animsFolder = Path.Combine(this.ResPath, "anim");
            if (Directory.Exists(animsFolder))
            {
                var files = Directory.EnumerateFiles(animsFolder, "*.xml", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    var filename = Path.GetFileNameWithoutExtension(file);

                    // For two files with the same name in different subfolders, only the first one
                    // enumerated is kept.
                    if (filename != null)
                    {
                        //Name duplicate..
                        if (this.AnimationResources.ContainsKey(filename))
                        {
                            Logger.LogWarning($"Broken animations! Duplicate name from animation folder: {filename}");
                            continue;
                        }

                        //Add..
                        this.AnimationResources.Add(filename, new ResourceObject(filename, null, file, ResourceType.Anim, -1)); //No read support so far..
                    }
                }
            }
            else
            {
                Logger.LogDebug("No dedicated animation folder.");
            }
        }

        /// <summary>
        /// Reads values/bools.xml into entries whose Content is the element's text, stored as read
        /// and not parsed as a boolean.
        /// </summary>
        private void LoadBoolResources()
        {
            //Path..
            var filePath = Path.Combine(this.ValuesPath, "bools.xml");

            if (File.Exists(filePath) == false)
            {
                Logger.LogDebug("No bools.xml available.");
                return;
            }

            // load xml
            var xmlDoc = XDocument.Load(filePath, LoadOptions.SetLineInfo);
            var root = xmlDoc.Root;
            if (root == null)
            {
                Logger.LogWarning("Broken bools.xml! Missing root node.");
                return;
            }

            //Elements..
            var elements = root.Elements();
            foreach (var element in elements)
            {
                var nameAttribute = element.Attribute("name");

                // Name is required..
                if (nameAttribute == null)
                {
                    Logger.LogWarning("Broken bools.xml! Missing name attribute.");
                    continue;
                }
                var name = nameAttribute.Value;

                // XElement.Value joins all descendant text, so any child markup is dropped and
                // only its text kept; an empty element gives an empty string, not null.
                var valueAttribute = element.Value;
                //No value check..

                //Name duplicate..
                if (this.BoolResources.ContainsKey(name))
                {
                    Logger.LogWarning($"Broken bools.xml! Duplicate name: {name}");
                    continue;
                }

                //Add..
                this.BoolResources.Add(name, new ResourceObject(name, valueAttribute, filePath, ResourceType.Bool, element.GetLineNumber()));
            }
        }

        /// <summary>
        /// Reads values/colors.xml with text values, then adds each .xml file under res/color and
        /// its subfolders as a content-less entry named after the file; a name already taken by
        /// colors.xml is skipped with a warning.
        /// </summary>
        private void LoadColorResources()
        {
            //Path..
            var filePath = Path.Combine(this.ValuesPath, "colors.xml");

            //colors.xml is optional, it's used sometimes for values only..
            if (File.Exists(filePath))
            {
                // load xml
                var xmlDoc = XDocument.Load(filePath, LoadOptions.SetLineInfo);
                var root = xmlDoc.Root;
                // As with anims.xml, returning here also skips the res/color folder scan below.
                if (root == null)
                {
                    Logger.LogWarning("Broken colors.xml! Missing root node.");
                    return;
                }

                //Elements..
                var elements = root.Elements();
                foreach (var element in elements)
                {
                    var nameAttribute = element.Attribute("name");

                    // Name is required..
                    if (nameAttribute == null)
                    {
                        Logger.LogWarning("Broken colors.xml! Missing name attribute.");
                        continue;
                    }
                    var name = nameAttribute.Value;

                    var valueAttribute = element.Value;
                    //No value check..

                    //Name duplicate..
                    if (this.ColorResources.ContainsKey(name))
                    {
                        Logger.LogWarning($"Broken colors.xml! Duplicate name: {name}");
                        continue;
                    }

                    //Add..
                    this.ColorResources.Add(name, new ResourceObject(name, valueAttribute, filePath, ResourceType.Color, element.GetLineNumber()));
                }
            }
            else
            {
                Logger.LogDebug("No colors.xml available.");
            }
            
            //There's also a "/res/color/" folder where some extra colors can be found, add them as well..
            var colorsFolder = Path.Combine(this.ResPath, "color");
            // This scan runs whether or not colors.xml exists, so a project can have folder colors
            // only.
            if (Directory.Exists(colorsFolder))
            {
                var files = Directory.EnumerateFiles(colorsFolder, "*.xml", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    var filename = Path.GetFileNameWithoutExtension(file);

                    if (filename != null)
                    {
                        //Name duplicate..
                        if (this.ColorResources.ContainsKey(filename))
                        {
                            Logger.LogWarning($"Broken colors! Duplicate name from color folder: {filename}");
                            continue;
                        }

                        //Add..
                        this.ColorResources.Add(filename, new ResourceObject(filename, null, file, ResourceType.Color, -1)); //No read support so far..
                    }
                }
            }
            else
            {
                Logger.LogDebug("No dedicated color folder.");
            }           
        }

        /// <summary>
        /// Reads values/dimens.xml; the text is kept raw, so any unit suffix stays part of Content
        /// and callers must parse it themselves.
        /// </summary>
        private void LoadDimensionResources()
        {
            //Path..
            var filePath = Path.Combine(this.ValuesPath, "dimens.xml");

            if (File.Exists(filePath) == false)
            {
                Logger.LogDebug("No dimens.xml available.");
                return;
            }

            // load xml
            var xmlDoc = XDocument.Load(filePath, LoadOptions.SetLineInfo);
            var root = xmlDoc.Root;
            if (root == null)
            {
                Logger.LogWarning("Broken dimens.xml! Missing root node.");
                return;
            }

            //Elements..
            var elements = root.Elements();
            foreach (var element in elements)
            {
                var nameAttribute = element.Attribute("name");

                // Name is required..
                if (nameAttribute == null)
                {
                    Logger.LogWarning("Broken dimens.xml! Missing name attribute.");
                    continue;
                }
                var name = nameAttribute.Value;

                var valueAttribute = element.Value;
                //No value check..

                //Name duplicate..
                if (this.DimensionResources.ContainsKey(name))
                {
                    Logger.LogWarning($"Broken dimens.xml! Duplicate name: {name}");
                    continue;
                }

                //Add..
                this.DimensionResources.Add(name, new ResourceObject(name, valueAttribute, filePath, ResourceType.Dimen, element.GetLineNumber()));
            }
        }

        /// <summary>
        /// Collects drawables from values/drawables.xml and from every res folder whose name starts
        /// with drawable, adding one object per element or file under the shared name key. Content
        /// is null for every drawable entry, and folder entries use line -1 with the file's own
        /// path.
        /// </summary>
        private void LoadDrawableResources()
        {
            //Path..
            var filePath = Path.Combine(this.ValuesPath, "drawables.xml");

            //Read the drawables.xml file if available..
            if (File.Exists(filePath))
            {
                // load xml
                var xmlDoc = XDocument.Load(filePath, LoadOptions.SetLineInfo);
                var root = xmlDoc.Root;
                // A missing root returns before the folder scan, so no drawable files are
                // collected in that case.
                if (root == null)
                {
                    Logger.LogWarning("Broken drawables.xml! Missing root node.");
                    return;
                }

                //Elements..
                var elements = root.Elements();
                foreach (var element in elements)
                {
                    var nameAttribute = element.Attribute("name");

                    // Name is required..
                    if (nameAttribute == null)
                    {
                        Logger.LogWarning("Broken drawables.xml! Missing name attribute.");
                        continue;
                    }
                    var name = nameAttribute.Value;

                    //Add key..
                    if (this.DrawableResources.ContainsKey(name) == false)
                    {
                        // The list is created on first sight of a name; later entries with that
                        // name are appended rather than rejected.
                        this.DrawableResources.Add(name, new List<ResourceObject>());
                    }

                    //Add resource..
                    this.DrawableResources[name].Add(new ResourceObject(name, null, filePath, ResourceType.Drawable, element.GetLineNumber()));
                }
            }
            else
            {
                Logger.LogDebug("No drawables.xml available.");
            }

            //Read all drawable folders..
            var resourceFolders = Directory.EnumerateDirectories(this.ResPath, "drawable*"); //Folder in /res/ starting with drawable

            // EnumerateDirectories looks only at the top level of res, while files inside each
            // matching folder are taken from all subfolders and with any extension.
            foreach (var resFolder in resourceFolders)
            {
                var files = Directory.EnumerateFiles(resFolder, "*.*", SearchOption.AllDirectories);
                foreach (var file in files)
                {
                    //Without extension..
                    var noExtension = Path.GetFileNameWithoutExtension(file);

                    // Two steps of extension removal turn button.9.png into button.9 and then
                    // button, so nine-patch images share a key with plain images of that name.
                    if (noExtension != null)
                    {
                        var name = noExtension;

                        // X.9.png .. (effectively we need to check if the file extension is .9, then cut out another)
                        if (name.EndsWith(".9"))
                        {
                            name = Path.GetFileNameWithoutExtension(name);
                        }

                        //Add key..
                        if (this.DrawableResources.ContainsKey(name) == false)
                        {
                            this.DrawableResources.Add(name, new List<ResourceObject>());
                        }

                        //Add resource..
                        this.DrawableResources[name].Add(new ResourceObject(name, null, file, ResourceType.Drawable, -1));
                    }
                }
            }
        }

        /// <summary>
        /// Reads values/integers.xml; no number parse happens, so Content holds whatever text the
        /// element has.
        /// </summary>
        private void LoadIntegerResources()
        {
            //Path..
            var filePath = Path.Combine(this.ValuesPath, "integers.xml");

            if (File.Exists(filePath) == false)
            {
                Logger.LogDebug("No integers.xml available.");
                return;
            }

            // load xml
            var xmlDoc = XDocument.Load(filePath, LoadOptions.SetLineInfo);
            var root = xmlDoc.Root;
            if (root == null)
            {
                Logger.LogWarning("Broken integers.xml! Missing root node.");
                return;
            }

            //Elements..
            var elements = root.Elements();
            foreach (var element in elements)
            {
                // Every child element with a name attribute is taken, whatever its tag.
                var nameAttribute = element.Attribute("name");

                // Name is required..
                if (nameAttribute == null)
                {
                    Logger.LogWarning("Broken integers.xml! Missing name attribute.");
                    continue;
                }
                var name = nameAttribute.Value;

                var valueAttribute = element.Value;
                //No value check..

                //Name duplicate..
                if (this.IntegerResources.ContainsKey(name))
                {
                    Logger.LogWarning($"Broken integers.xml! Duplicate name: {name}");
                    continue;
                }

                //Add..
                this.IntegerResources.Add(name, new ResourceObject(name, valueAttribute, filePath, ResourceType.Integer, element.GetLineNumber()));
            }
        }

        /// <summary>
        /// Only names and line numbers are recorded; the quantity items inside each element are not
        /// read, so Content is null.
        /// </summary>
        private void LoadPluralResources()
        {
            //Path..
            var filePath = Path.Combine(this.ValuesPath, "plurals.xml");

            if (File.Exists(filePath) == false)
            {
                Logger.LogDebug("No plurals.xml available.");
                return;
            }

            // load xml
            var xmlDoc = XDocument.Load(filePath, LoadOptions.SetLineInfo);
            var root = xmlDoc.Root;
            if (root == null)
            {
                Logger.LogWarning("Broken plurals.xml! Missing root node.");
                return;
            }

            //Elements..
            var elements = root.Elements();
            foreach (var element in elements)
            {
                var nameAttribute = element.Attribute("name");

                // Name is required..
                if (nameAttribute == null)
                {
                    Logger.LogWarning("Broken plurals.xml! Missing name attribute.");
                    continue;
                }
                var name = nameAttribute.Value;

                //Name duplicate..
                if (this.PluralResources.ContainsKey(name))
                {
                    Logger.LogWarning($"Broken plurals.xml! Duplicate name: {name}");
                    continue;
                }

                //Add..
                this.PluralResources.Add(name, new ResourceObject(name, null, filePath, ResourceType.Plurals, element.GetLineNumber()));
            }
        }

        /// <summary>
        /// Content comes from XElement.Value, so inline formatting tags inside a string lose their
        /// markup while their text stays; surrounding whitespace is kept.
        /// </summary>
        private void LoadStringResources()
        {
            //Path..
            var filePath = Path.Combine(this.ValuesPath, "strings.xml");

            if (File.Exists(filePath) == false)
            {
                Logger.LogDebug("No strings.xml available.");
                return;
            }

            // load xml
            var xmlDoc = XDocument.Load(filePath, LoadOptions.SetLineInfo);
            var root = xmlDoc.Root;
            if (root == null)
            {
                Logger.LogWarning("Broken strings.xml! Missing root node.");
                return;
            }

            //Elements..
            var elements = root.Elements();
            foreach (var element in elements)
            {
                var nameAttribute = element.Attribute("name");

                // Name is required..
                if (nameAttribute == null)
                {
                    Logger.LogWarning("Broken strings.xml! Missing name attribute.");
                    continue;
                }
                var name = nameAttribute.Value;

                var valueAttribute = element.Value;
                //No value check..

                //Name duplicate..
                if (this.StringResources.ContainsKey(name))
                {
                    Logger.LogWarning($"Broken strings.xml! Duplicate name: {name}");
                    continue;
                }

                //Add..
                this.StringResources.Add(name, new ResourceObject(name, valueAttribute, filePath, ResourceType.String, element.GetLineNumber()));
            }
        }

        /// <summary>
        /// Style entries record name, file and line only; parent attributes and item children are
        /// not read.
        /// </summary>
        private void LoadStyleResources()
        {
            //Path..
            var filePath = Path.Combine(this.ValuesPath, "styles.xml");

            if (File.Exists(filePath) == false)
            {
                Logger.LogDebug("No styles.xml available.");
                return;
            }

            // load xml
            var xmlDoc = XDocument.Load(filePath, LoadOptions.SetLineInfo);
            var root = xmlDoc.Root;
            if (root == null)
            {
                Logger.LogWarning("Broken styles.xml! Missing root node.");
                return;
            }

            //Elements..
            var elements = root.Elements();
            foreach (var element in elements)
            {
                var nameAttribute = element.Attribute("name");

                // Name is required..
                if (nameAttribute == null)
                {
                    Logger.LogWarning("Broken styles.xml! Missing name attribute.");
                    continue;
                }
                var name = nameAttribute.Value;

                //Name duplicate..
                if (this.StyleResources.ContainsKey(name))
                {
                    Logger.LogWarning($"Broken styles.xml! Duplicate name: {name}");
                    continue;
                }

                //Add..
                this.StyleResources.Add(name, new ResourceObject(name, null, filePath, ResourceType.Style, element.GetLineNumber()));
            }
        }

        /// <summary>
        /// Parses values/public.xml into PublicIDs, one entry per valid public element, and decides
        /// whether the file may later be rewritten. An element that cannot be represented is
        /// skipped and clears CanGeneratePublicXml, because a rewrite built from PublicIDs would
        /// silently lose it. A missing file clears the flag and leaves PublicXmlPath as it was.
        /// </summary>
        private void LoadPublicIDs()
        {
            //Path..
            this.CanGeneratePublicXml = true; //By default it's true..
            var filePath = Path.Combine(this.ValuesPath, "public.xml");

            //public.xml is optional too..
            if (File.Exists(filePath) == false)
            {
                Logger.LogDebug("No public.xml available.");
                this.CanGeneratePublicXml = false;
                return;
            }

            //Save the path..
            this.PublicXmlPath = filePath;

            //Load public.xml..
            var xmlDoc = XDocument.Load(filePath, LoadOptions.SetLineInfo);
            var root = xmlDoc.Root;
            if (root == null)
            {
                Logger.LogWarning("Broken public.xml! Missing root node.");
                this.CanGeneratePublicXml = false;
                return;
            }

            //Elements..
            var elements = root.Elements();
            // Each skipped element below only logs and clears the flag; parsing carries on so the
            // rest of the table is still available for reading.
            foreach (var element in elements)
            {
                //Type check..
                if (element.Name != "public")
                {
                    Logger.LogWarning($"Unknown entry in public.xml: {element}");
                    this.CanGeneratePublicXml = false;
                    continue;
                }

                var typeAttribute = element.Attribute("type");
                var nameAttribute = element.Attribute("name");
                var idAttribute = element.Attribute("id");

                // Everything is required..
                if (typeAttribute == null || nameAttribute == null || idAttribute == null)
                {
                    Logger.LogWarning($"Broken public.xml entry: {element}");
                    this.CanGeneratePublicXml = false;
                    continue;
                }

                var type = typeAttribute.Value;
                var name = nameAttribute.Value;
                var idString = idAttribute.Value;

                //Type parse..
                ResourceType parsedType;
                // Matching ignores case, so type="string" parses to ResourceType.String. An
                // unmatched type is logged and kept as Unknown without clearing the flag, and the
                // raw type text is passed to the entry alongside the parsed value.
                if (Enum.TryParse(type, true, out parsedType) == false)
                {
                    Logger.LogFatalError($"Unknown type value in public.xml: {element}");
                    parsedType = ResourceType.Unknown;
                }

                //Trim "0x" prefix..
                idString = idString.Substring(idString.IndexOf('x') + 1);

                //Hex to int..
                int id;
                // The Substring above drops everything up to and including the first x:
                // "0x7f040001" becomes "7f040001", and a value with no x stays whole because
                // IndexOf returns -1. HexNumber does not accept a 0x prefix, which is why the trim
                // comes first.
                if (Int32.TryParse(idString, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out id) == false)
                {
                    Logger.LogWarning($"Broken id value in public.xml: {element}");
                    this.CanGeneratePublicXml = false;
                    continue;
                }

                //Find resource to link..
                var resourceDictionary = GetResourceListFromType(parsedType);
                ResourceObject resource = null;
                if (resourceDictionary != null && resourceDictionary.ContainsKey(name))
                {
                    //Resource found..
                    resource = resourceDictionary[name];
                }

                //Add..
                var publicResourceId = new PublicResourceID(parsedType, type, name, id, resource);
                // The line number is applied after construction; AddResourceToPublicXml does not
                // set one for the entries it creates.
                var lineNumber = element.GetLineNumber();
                publicResourceId.SetLineNumber(lineNumber);
                this.PublicIDs.Add(publicResourceId);
            }
        }

        /// <summary>
        /// Maps a type to its name-keyed dictionary for LoadPublicIDs. Style and Drawable fall to
        /// the default like every unlisted type, so this returns null for them.
        /// </summary>
        private Dictionary<string, ResourceObject> GetResourceListFromType(ResourceType type)
        {
            switch (type)
            {
                case ResourceType.Array:
                    return ArrayResources;
                case ResourceType.Anim:
                    return AnimationResources;
                case ResourceType.Bool:
                    return BoolResources;
                case ResourceType.Color:
                    return ColorResources;
                case ResourceType.Dimen:
                    return DimensionResources;
                case ResourceType.Integer:
                    return IntegerResources;
                case ResourceType.Plurals:
                    return PluralResources;
                case ResourceType.String:
                    return StringResources;
                default:
                    return null;
            }
        }

        #endregion Loading Resources

        #region Public ID

        /// <summary>
        /// Lists every loaded resource that has no PublicIDs entry with the same type and name,
        /// visiting the single-object dictionaries in a fixed order and then drawables. Each
        /// drawable object is checked on its own, so a drawable found in three folders appears
        /// three times when it lacks an ID.
        /// </summary>
        public IEnumerable<ResourceObject> GetNonPublicResources()
        {
            List<ResourceObject> resourceList = new List<ResourceObject>();

            //Collect all resources from all list..

            resourceList.AddRange(GetNonPublicResources(this.ArrayResources));
            resourceList.AddRange(GetNonPublicResources(this.AnimationResources));
            resourceList.AddRange(GetNonPublicResources(this.BoolResources));
            resourceList.AddRange(GetNonPublicResources(this.ColorResources));
            resourceList.AddRange(GetNonPublicResources(this.DimensionResources));
            resourceList.AddRange(GetNonPublicResources(this.IntegerResources));
            resourceList.AddRange(GetNonPublicResources(this.PluralResources));
            resourceList.AddRange(GetNonPublicResources(this.StringResources));
            resourceList.AddRange(GetNonPublicResources(this.StyleResources));

            //Collect all resources with duplicate names included..
            foreach (var duplicates in this.DrawableResources)
            {
                resourceList.AddRange(GetNonPublicResources(duplicates.Value));
            }

            return resourceList;
        }

        /// <summary>
        /// Flattens the dictionary values to a list so both overloads share one check.
        /// </summary>
        private IEnumerable<ResourceObject> GetNonPublicResources(Dictionary<string, ResourceObject> resourceDic)
        {
            return GetNonPublicResources(resourceDic.Select(r => r.Value).ToList());
        }

        private IEnumerable<ResourceObject> GetNonPublicResources(IEnumerable<ResourceObject> resourceList)
        {
            List<ResourceObject> nonPublicResources = new List<ResourceObject>();

            foreach (var res in resourceList)
            {
                // Android tells resources apart by type and name, so both must match. Cost is
                // PublicIDs count times resource count.
                var found = this.PublicIDs.FirstOrDefault(id => id.Type == res.Type && id.Name == res.Name);
                if (found == null)
                {
                    nonPublicResources.Add(res);
                }
            }

            return nonPublicResources;
        }

        /// <summary>
        /// Picks the next free ID for the resource's type, records it in PublicIDs and returns it,
        /// or -1 on an exception. With 0x7f040000 and 0x7f040003 already of that type, the max is
        /// 0x7f040003 and the result is 0x7f040004. For a new type whose highest ID overall is
        /// 0x7f0a0012, masking gives 0x7f0a0000 and adding 0x10000 yields 0x7f0b0000. Only memory
        /// changes.
        /// </summary>
        public int AddResourceToPublicXml(ResourceObject resource)
        {
            var newID = -1;
            try
            {
                //Find new public id for the resource..
                var sameTypeResources = this.PublicIDs.Where(id => id.Type == resource.Type).ToList();
                if (sameTypeResources.Count > 0)
                {
                    //Use the last ID as a starting point..
                    var lastID = sameTypeResources.Max(id => id.ID);

                    newID = lastID + 1;
                }
                else
                {
                    // IDs are 0xPPTTEEEE: a type without public IDs starts the block after the
                    // highest type, or 0x7f010000 when there are no public IDs at all.
                    var maxID = this.PublicIDs.Count > 0 ? this.PublicIDs.Max(id => id.ID) : 0x7f000000;
                    newID = (maxID & 0x7fff0000) + 0x10000;
                }

                //Test for collisions - the next free ID stays in the type's block
                while (this.PublicIDs.Any(id => id.ID == newID))
                {
                    newID++;
                }

                //Create & add..
                var publicId = new PublicResourceID(resource.Type, resource.Type.ToString().ToLower(), resource.Name, newID, resource);
                this.PublicIDs.Add(publicId);

                return newID;
            }
            catch (Exception e)
            {
                Logger.LogError($"Can't add resource to public.xml, exception: {e.Message}");

                //Return something invalid..
                return -1;
            }
        }

        /// <summary>
        /// Writes only to the path public.xml was loaded from, and only if that file still exists;
        /// a project without public.xml cannot get one created here.
        /// </summary>
        public bool GeneratePublicXmlAndSave()
        {
            //Path..
            if (String.IsNullOrEmpty(this.PublicXmlPath) || File.Exists(this.PublicXmlPath) == false)
            {
                Logger.LogError($"Can't generate and save public.xml, broken public.xml path: {this.PublicXmlPath}");
                return false;
            }

            return GeneratePublicXmlAndSaveToFile(this.PublicXmlPath);
        }

        /// <summary>
        /// Builds a new resources document from PublicIDs alone, so IDs added or deleted in memory
        /// take effect and anything not in the list is absent from the written file.
        /// </summary>
        private bool GeneratePublicXmlAndSaveToFile(string path)
        {
            //If loading was problematic, then skip..
            if (this.CanGeneratePublicXml == false)
            {
                Logger.LogError("Loading public.xml resulted in errors. Can't generate public.xml from the loaded data!");
                return false;
            }

            //Creating new xml..
            var xmlDoc = new XDocument();
            var root = new XElement("resources");
            xmlDoc.Add(root);

            //Go through all public IDs and create entries..
            var orderedIds = this.PublicIDs.OrderBy(id => id.Type).ThenBy(id => id.ID); //Order by type and ID value..
            foreach (var id in orderedIds)
            {
                var publicNode = new XElement("public");
                publicNode.Add(new XAttribute("type", id.TypeName));
                publicNode.Add(new XAttribute("name", id.Name));
                // x08 gives eight lower-case hex digits with leading zeros, so 2130968577 is
                // written as 0x7f040001.
                publicNode.Add(new XAttribute("id", $"0x{id.ID:x08}"));

                root.Add(publicNode);
            }

            try
            {
                // Save replaces the file; on failure the method returns before the reload, so the
                // in-memory list keeps its edits.
                xmlDoc.Save(path);
            }
            catch (Exception ex)
            {
                Logger.LogError($"Can't save generated public.xml! Exception: {ex.Message}");
                return false;
            }

            //Reload resources, so references are updated..
            Initialize();

            // After the reload every collection holds new objects, so ResourceObject and
            // PublicResourceID references that callers held from before are no longer in these
            // collections.
            return true;
        }

        /// <summary>
        /// Removes the entry in memory only; the file changes once GeneratePublicXmlAndSave runs.
        /// Contains and Remove use the list's default equality for PublicResourceID.
        /// </summary>
        public bool DeletePublicID(PublicResourceID id)
        {
            if (this.PublicIDs.Contains(id) == false)
            {
                Logger.LogError("Can't find the public ID to delete...");
                return false;
            }

            //Remove from list
            this.PublicIDs.Remove(id);
            return true;
        }

        #endregion Public ID

        #region Helper

        /// <summary>
        /// Returns the stored text for the five types that keep Content, or null when the name was
        /// not loaded. Every other type named below gives null, and a value outside the enum
        /// members listed here throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetResourceValue(string name, ResourceType type)
        {
            switch (type)
            {
                case ResourceType.Bool:
                    // ContainsKey guards the indexer, which would throw KeyNotFoundException on a
                    // missing name.
                    return this.BoolResources.ContainsKey(name) ? this.BoolResources[name].Content : null;
                case ResourceType.Color:
                    return this.ColorResources.ContainsKey(name) ? this.ColorResources[name].Content : null;
                case ResourceType.Dimen:
                    return this.DimensionResources.ContainsKey(name) ? this.DimensionResources[name].Content : null;
                case ResourceType.Integer:
                    return this.IntegerResources.ContainsKey(name) ? this.IntegerResources[name].Content : null;
                case ResourceType.String:
                    return this.StringResources.ContainsKey(name) ? this.StringResources[name].Content : null;
                case ResourceType.Array:
                case ResourceType.Anim:
                case ResourceType.Animator:
                case ResourceType.Attr:
                case ResourceType.Drawable:
                case ResourceType.Fraction:
                case ResourceType.Id:
                case ResourceType.Interpolator:
                case ResourceType.Layout:
                case ResourceType.Menu:
                case ResourceType.Mipmap:
                case ResourceType.Plurals:
                case ResourceType.Raw:
                case ResourceType.Style:
                case ResourceType.Xml:
                case ResourceType.Unknown:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        #endregion Helper
    }
}
