/*
 * Cross-checks the UI side of the device package. The constructor loads the registry, the device
 * configuration and the UI configuration in the order the DTM does. Each test walks the UI
 * definitions and holds every name against the device variables and commands, the templates in
 * Controls.xaml, the language file and the business logic. That logic is checked two ways: its
 * source files are read as text and searched with regular expressions for literal names, and its
 * compiled assemblies are opened in a MetadataLoadContext to check base classes and constructors.
 * Classes is built once per run from the source tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using SOLRELIO.Common;
using SOLRELIO.Configuration;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.DeviceRegister;
using SOLRELIO.Feature;
using SOLRELIO.HART;
using SOLRELIO.Util;
using Xunit;

namespace DTMWPG.Tests
{
    /// <summary>
    /// The UI half of the device package read as the DTM reads it (registry, device and UI configuration), and every
    /// name in it held against the control dictionary, the variables, the language file and the business logic, whose
    /// classes are inspected as metadata (a page or a mediator touches WPF, which Mono lacks).
    /// </summary>
    public class PackageUITests
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private readonly SOLRELIOPackage _Package = new SOLRELIOPackage(new AssemblyPackageInformation("DTMWPGPackage", "1.0.2", "", Folder), new NullLogger());
        private readonly HartConfiguration _Device = new HartConfiguration();
        private readonly UIConfiguration _UI = new UIConfiguration();

        /// <summary>Source text of each 002 class, by class name.</summary>
        private static readonly Dictionary<string, string> Classes = ReadClasses();

        /// <summary>
        /// The file names of both configurations come from the registry entry, so the registry has
        /// to load first.
        /// </summary>
        public PackageUITests()
        {
            DeviceRegistry registry = new DeviceRegistry(_Package, new NullLogger());
            Assert.True(registry.Load());
            DeviceDefinition device = registry.GetDeviceDefinition("DTMWPG");
            Assert.True(_Device.Load(_Package.GetFileStream(device.DeviceConfiguration)));
            // the reader takes the UI definitions from the loaded assemblies
            Assembly.Load("SOLRELIO.Controls");
            Assert.True(_UI.Load(_Package.GetFileStream(device.UIConfiguration)));
        }

        [Fact]
        public void EveryMenuOpensItsTabsAndEveryMethodHasThePagesItsClassesName()
        {
            // Menu items name tab widgets in the widget section. Every tab except an alert must
            // have a view holding exactly one layout.
            Section widgets = _UI.GetSection(UIConfiguration.WidgetSection);
            foreach (string menu in new[] { "fdtOnlineParameterize", "fdtOfflineParameterize" })
                foreach (MenuItemDefinition item in _UI.GetMenuGroupDefinition(menu).Children)
                {
                    Assert.All(((TabWidgetDefinition)widgets.GetElement(item.Name)).Children.Where(tab => !(tab is AlertWidgetDefinition)),
                        tab => Assert.IsAssignableFrom<LayoutDefinition>(((WidgetDefinition)tab).View.Children.Single()));
                    // a screen's text fields show their captions and units: the Wave style, not the Plain one
                    Assert.Empty(Descendants(widgets.GetElement(item.Name)).OfType<TextDefinition>());
                }

            // FindAll searches the whole UI configuration, including method widgets that no menu
            // reaches directly.
            foreach (MethodWidgetDefinition method in _UI.FindAll<MethodWidgetDefinition>())
            {
                // The cast assumes the pages element comes first among the method's children; any
                // other first child throws and fails the test.
                MethodPagesDefinition pages = (MethodPagesDefinition)method.Children[0];
                Assert.True(pages.ContainsElement(method.DefaultMethodPage), method.Name);
                // At least one page has to be both a cancel page and a last page.
                Assert.Contains(pages.Children.Cast<MethodPageDefinition>(), page => page.IsCancelPage && page.IsLast);
                foreach (MethodPageDefinition page in pages.Children)
                {
                    // Each page's layout sits in the method's view under the page's own name.
                    MethodPageLayoutDefinition layout = (MethodPageLayoutDefinition)method.View.GetElement(page.Name);
                    Assert.IsAssignableFrom<LayoutDefinition>(layout.View.Children.Single());
                    // page.Type is a full type name. Substring(9) strips the nine characters of
                    // DTMWPGBL. to give the class name that Classes is keyed by. A page without a
                    // type names no pages.
                    IEnumerable<string> named = page.Type == null ? new string[0] : PagesNamedBy(Classes[page.Type.Substring(9)]);
                    // The names found in the class source and the page's NextPage must all be
                    // pages of this same method; a null NextPage is skipped.
                    Assert.All(named.Concat(new[] { page.NextPage }).Where(name => name != null), name => Assert.True(pages.ContainsElement(name), method.Name + ": " + name));
                }
            }
        }

        [Fact]
        public void EveryControlAndItemTheBusinessLogicUsesIsOnTheWidgetItServes()
        {
            // Tab widgets are skipped, and each other widget is checked against every element
            // below it at any depth.
            foreach (WidgetDefinition widget in _UI.FindAll<WidgetDefinition>().Where(widget => !(widget is TabWidgetDefinition)))
            {
                List<IConfigurationElement> elements = Descendants(widget).ToList();
                HashSet<string> names = new HashSet<string>(elements.Select(element => element.Name));
                // Controls without a data item add null here, which no literal found in the source
                // can match.
                HashSet<string> items = new HashSet<string>(elements.OfType<ControlDefinition>().Select(control => control.DataItem));
                // a button runs the operations of the event its action names (looked up by element name)
                Assert.All(elements.OfType<ButtonDefinition>(), button => Assert.NotNull(widget.GetElement("EventSubscription").GetElement(button.Action)));
                // Only element types in DTMWPGBL have their source checked.
                foreach (string type in elements.Select(element => element.Type).Where(type => type != null && type.StartsWith("DTMWPGBL.")))
                {
                    string source = Classes[type.Substring(9)];
                    // A string literal passed as the first argument to these control calls must
                    // name an element of this widget; calls whose argument is a variable are not
                    // seen.
                    Assert.All(Literals(source, @"(?:GetControl|HideControl|ShowControl|EnableControl|DisableControl|HideOrShowControl|CheckRadioButton)\(\s*"), name => Assert.Contains(name, names));
                    // Item names come from three places: literal first arguments of GetItem,
                    // SetValue and GetValue; string indexers; and every literal in a new string[]
                    // initializer. For values["tag"], group 1 is values, so tag counts. An indexer
                    // is left out only when the word just before the bracket ends with
                    // ResultCollection or is ItemValueCollection.
                    Assert.All(Literals(source, @"(?:GetItem|SetValue|GetValue)\(\s*")
                        .Concat(Regex.Matches(source, @"(\w+)\[\s*""(\w+)""\s*\]").Cast<Match>().Where(m => !m.Groups[1].Value.EndsWith("ResultCollection") && m.Groups[1].Value != "ItemValueCollection").Select(m => m.Groups[2].Value))
                        .Concat(Regex.Matches(source, @"new string\[\]\s*\{([^}]*)\}").Cast<Match>().SelectMany(m => Literals(m.Groups[1].Value, ""))),
                        item => Assert.True(items.Contains(item), widget.Name + ": " + item));
                }
            }
        }

        [Fact]
        public void EveryKeyVariableResourceAndImageIsDefined()
        {
            // The x: namespace, so that the Key attribute can be read under its qualified name.
            XNamespace xaml = "http://schemas.microsoft.com/winfx/2006/xaml";
            // Keys of the top-level elements of Controls.xaml; an element without a key adds null.
            HashSet<string> keys = new HashSet<string>(XDocument.Load(_Package.GetFileAbsoultePath("Controls.xaml")).Root.Elements().Select(template => (string)template.Attribute(xaml + "Key")));
            // Views, tab widgets and alert groups are left out of the template check.
            List<ControlDefinition> controls = _UI.FindAll<ControlDefinition>().Where(control => !(control is ViewDefinition) && !(control is TabWidgetDefinition) && !(control is AlertGroupDefinition)).ToList();
            // Each remaining control's TypeOf must be a template key, and each control with a data
            // item must name a variable.
            Assert.All(controls, control => Assert.True(keys.Contains(control.TypeOf), control.Name + ": " + control.TypeOf));
            Assert.All(controls.Where(control => control.DataItem != null), control => Assert.NotNull(_Device.GetVariableDefinition(control.DataItem)));
            // a screen subscribes items the device reads; a wizard page its own items (WizardPagesSubscribeTheirItems)
            Assert.All(_UI.FindAll<WidgetDefinition>().Where(widget => !(widget is MethodWidgetDefinition)).SelectMany(Descendants).OfType<SubscribeItemDefination>(),
                item => Assert.True(_Device.GetCommand(item.Name, CommandType.Read) != null, item.Name));
            // a tag and a custom unit take the Latin-1 characters of their commands, not only letters and digits
            Assert.All(new[] { "Long_Tag", "custom_scale_unit_string" },
                name => Assert.Equal("ascii", _Device.GetVariableDefinition(name).Children.OfType<FormatValidatorDefinition>().Single().format));

            // Keys of the Resource elements of the English language file.
            HashSet<string> texts = new HashSet<string>(XDocument.Load(_Package.GetFileAbsoultePath("_1033.Application.lang")).Root.Elements("Resource").Select(text => (string)text.Attribute("key")));
            // The sources of both projects are searched as one text, so a key used anywhere
            // satisfies the check.
            string code = string.Concat(Sources("DTMWPGBL").Concat(Sources("SOLRELIO.Controls")).Select(File.ReadAllText));
            // The keys used are: the first literal of GetString and ShowUserDialog, the literal
            // after the first argument of DisplayInavlidMessgae, every quoted res_ string, all
            // element labels, alert group names, and the labels of variables that controls show.
            IEnumerable<string> used = Literals(code, @"(?:GetString\(|ShowUserDialog\(|DisplayInavlidMessgae\(\w+,)\s*")
                .Concat(Regex.Matches(code, @"""(res_\w+)""").Cast<Match>().Select(m => m.Groups[1].Value))
                .Concat(_UI.FindAll<ConfigurationElement>().Select(element => element.Label).Where(label => label != null))
                // an alert group's name is the key of its heading
                .Concat(_UI.FindAll<AlertGroupDefinition>().Select(group => group.Name))
                .Concat(controls.Where(control => control.DataItem != null).Select(control => _Device.GetVariableDefinition(control.DataItem).Label));
            // Distinct first, so each missing key fails once.
            Assert.All(used.Distinct(), key => Assert.True(texts.Contains(key), key));

            // Every quoted file name with an image extension in either source must exist in the
            // package.
            Assert.All(Regex.Matches(code, @"""([\w.]+\.(?:png|gif|jpg|ico))""").Cast<Match>().Select(m => m.Groups[1].Value).Distinct(),
                image => Assert.True(File.Exists(_Package.GetFileAbsoultePath(image)), image));
        }

        [Fact]
        public void EveryMethodOpensFromAStatusImageOrAnAlertOverItemsItsWidgetReads()
        {
            // Collects each widget name that an image state or an alert link opens. At the end
            // every name must be a method, and every method must be among them.
            List<string> opened = new List<string>();
            Section expressions = _Device.GetSection("ExpressionSection");
            foreach (WidgetDefinition widget in _UI.FindAll<WidgetDefinition>().Where(widget => !(widget is TabWidgetDefinition) && !(widget is AlertGroupDefinition)))
            {
                List<IConfigurationElement> elements = Descendants(widget).ToList();
                // Items the widget's subscriptions read.
                HashSet<string> read = new HashSet<string>(elements.OfType<SubscribeItemDefination>().Select(item => item.Name));
                // an image shows the item of its variable's enumeration that has the value, and opens the method it names
                foreach (ImageStateDefinition image in elements.OfType<ImageStateDefinition>())
                {
                    // ImageState.Initialize sizes the image and shows its default state only for a definition with a type
                    Assert.Equal("image", image.Type);
                    // its canvas holds the transparent 90x20 button at (88,45) that opens the method
                    Assert.True(image.Width >= 88 + 90 && image.Height >= 45 + 20, image.Name);
                    // The image's item must be among those the widget reads.
                    Assert.Contains(image.DataItem, read);
                    EnumerationDefinition states = _Device.GetEnumeration(_Device.GetVariableDefinition(image.DataItem).Enum);
                    Assert.All(states.Items.Where(state => state.ImageSource != null), state => Assert.True(File.Exists(_Package.GetFileAbsoultePath(state.ImageSource)), state.ImageSource));
                    // A default state is needed only when some state has an image, and then
                    // DefaultState must name an item of the enumeration.
                    Assert.True(!states.Items.Any(state => state.ImageSource != null) || states.GetItemMatchingName(image.DefaultState) != null, image.Name);
                    // For an item computed by an expression, each state value must also be a value
                    // of the enumeration, so every state the expression gives can pick an image.
                    ExprCommandDefinition expression = expressions.GetElement(image.DataItem) as ExprCommandDefinition;
                    if (expression != null)
                        Assert.All(expression.Children.Cast<DeviceStateDefinition>(), state => Assert.NotNull(states.GetItemMatchingValue(state.Value)));
                    // Every state's navigation widget is collected, nulls included; the nulls are
                    // dropped before the final checks.
                    opened.AddRange(states.Items.Select(state => state.NavigationWidget));
                }
                // an alert shows by its item: a flag, or a condition over items that read 1
                foreach (AlertDefinition alert in elements.OfType<AlertDefinition>())
                {
                    // An alert is named after the item it watches, which the widget must read.
                    Assert.Contains(alert.Name, read);
                    // Without IncludeIf the item itself is the flag and must be Bool; with one,
                    // every item its expression mentions must be read.
                    if (alert.IncludeIf == null)
                        Assert.Equal("Bool", _Device.GetVariableDefinition(alert.Name).DataType);
                    else
                        Assert.All(new ExpressionParser(alert.IncludeIf).FeatureList, item => Assert.Contains(item, read));
                    opened.AddRange(alert.Children.OfType<AlertLinkDefinition>().Select(link => link.WidgetLink));
                }
            }
            Assert.All(opened.Where(name => name != null), name => Assert.IsType<MethodWidgetDefinition>(_UI.GetWidgetDefinition(name)));
            // The reverse direction: no method widget may be left that nothing opens.
            Assert.All(_UI.FindAll<MethodWidgetDefinition>(), method => Assert.Contains(method.Name, opened));
        }

        /// <summary>
        /// A screen shows a value through its variable's formatter only with a formatString or dynamicPrecision; a PV
        /// control shows the variable that the variable-code item names (notUsed: none), as for each code the stand-in has.
        /// </summary>
        [Fact]
        public void ScreensFormatWithEveryFormatterAndPVControlsFindTheVariableOfEachCode()
        {
            // Empty strings count as missing, so a variable with a formatter needs a non-empty
            // FormatString or DynamicPrecision.
            Assert.All(_Device.FindAll<VariableDefinition>().Where(variable => variable.Formatter != null),
                variable => Assert.False(string.IsNullOrEmpty(variable.FormatString) && string.IsNullOrEmpty(variable.DynamicPrecision), variable.Name));
            EnumerationDefinition codes = _Device.GetEnumeration("device_variable_code_enum");
            Assert.Equal("notUsed", codes.GetItemMatchingValue("250").Name);
            // Value elements whose name ends in ary_variable_code hold codes, and each code's
            // enumeration item name must itself be a variable.
            foreach (XElement code in XElement.Load(_Package.GetFileAbsoultePath("HartDevice.xml")).Elements().Where(value => ((string)value.Attribute("name")).EndsWith("ary_variable_code")))
                Assert.NotNull(_Device.GetVariableDefinition(codes.GetItemMatchingValue((string)code.Attribute("value")).Name));
        }

        /// <summary>
        /// Creating a page's bound items disables the wizard (Next, Back, the page) until every subscription of its
        /// controller has updated once: each page that binds items reads them once through its own subscription.
        /// </summary>
        [Fact]
        public void WizardPagesSubscribeTheirItems()
        {
            foreach (MethodPageLayoutDefinition page in _UI.FindAll<MethodPageLayoutDefinition>())
            {
                // Data items of every control in the page layout, in document order and without
                // duplicates.
                List<string> items = Descendants(page.View).OfType<ControlDefinition>().Select(control => control.DataItem).Where(item => item != null).Distinct().ToList();
                // SingleOrDefault throws if a page has more than one subscription.
                SubscriptionDefinition subscription = page.Subscriptions == null ? null : page.Subscriptions.Children.Cast<SubscriptionDefinition>().SingleOrDefault();
                // A page with bound items needs a subscription marked UpdateOnce.
                Assert.True(items.Count == 0 || (subscription != null && subscription.UpdateOnce), page.Name);
                // Assert.Equal on lists compares order too, so the subscription must list the
                // bound items in the same order as the layout.
                Assert.Equal(items, subscription == null ? new List<string>() : subscription.Children.Select(item => item.Name).ToList());
            }
        }

        /// <summary>An offline screen whose mediators convert the refresh read's values subscribes nothing that would read them raw again.</summary>
        [Fact]
        public void OfflineScreensThatConvertTheirReadSubscribeNothing()
        {
            Section widgets = _UI.GetSection(UIConfiguration.WidgetSection);
            // Screens of the offline menu whose mediator class overrides AfterReadItems, found by
            // searching the class source text.
            List<WidgetDefinition> converting = _UI.GetMenuGroupDefinition("fdtOfflineParameterize").Children
                .SelectMany(item => widgets.GetElement(item.Name).Children.OfType<WidgetDefinition>())
                .Where(screen => Descendants(screen).OfType<WidgetMediatorDefinition>().Any(mediator => mediator.Type != null && Classes[mediator.Type.Substring(9)].Contains("override void AfterReadItems")))
                .ToList();
            // Without this, the test would pass if the search found no such screen at all.
            Assert.NotEmpty(converting);
            Assert.All(converting, screen => Assert.Empty(Descendants(screen).OfType<SubscribeItemDefination>()));
        }

        [Fact]
        public void EveryTypeTheFactoriesCreateIsAClassWithTheirConstructorAndEveryClassIsNamed()
        {
            // base class of each kind -> constructor the framework calls, by parameter type names
            Dictionary<string, string> constructors = new Dictionary<string, string>
            {
                { "MethodPage", "ILogger" }, { "WidgetMediatorBase", "String,IWidgetController,ILogger" },
                { "OperationBase", "OperationDefinition,IWidgetController,ILogger" }, { "FeatureBase", "String,String,IDeviceBase,ILogger" },
                { "FormatterBase", "IDeviceBase,FormatterDefinition,ILogger" }, { "Validator", "IClientDevice,ILogger" },
                { "PrintItem", "String,DeviceDTMBase,ILogger" }, { "HartCommand", "IDataSource,HartCommandDefinition,HartConfiguration,ILogger" }
            };
            // The print section may be absent, in which case it adds no types.
            Section print = _Device.GetSection("printSection");
            // Pairs each type name the configurations give with the kind it must derive from. A
            // formatter name that matches no FormatterDefinition is taken as a type name itself.
            // Null names and duplicate pairs are dropped.
            var named = _UI.FindAll<MethodPageDefinition>().Select(page => Tuple.Create(page.Type, "MethodPage"))
                .Concat(_UI.FindAll<WidgetMediatorDefinition>().Where(mediator => !(mediator is WidgetMediatorsDefinition)).Select(mediator => Tuple.Create(mediator.Type, "WidgetMediatorBase")))
                .Concat(_UI.FindAll<OperationDefinition>().Select(operation => Tuple.Create(operation.Type, "OperationBase")))
                .Concat(_UI.FindAll<FeatureDefinition>().Select(feature => Tuple.Create(feature.Type, "FeatureBase")))
                .Concat(_Device.Variables.Where(variable => !_Device.FindAll<FormatterDefinition>().Any(formatter => formatter.Name == variable.Formatter)).Select(variable => Tuple.Create(variable.Formatter, "FormatterBase")))
                .Concat(_Device.FindAll<FormatterDefinition>().Select(formatter => Tuple.Create(formatter.Type, "FormatterBase")))
                .Concat(_Device.FindAll<ValidatorDefinition>().Select(validator => Tuple.Create(validator.Type, "Validator")))
                .Concat(_Device.Commands.Select(command => Tuple.Create(command.Type, "HartCommand")))
                .Concat(print == null ? new Tuple<string, string>[0] : print.Children.Select(item => Tuple.Create(item.Type, "PrintItem")))
                .Where(type => type.Item1 != null).Distinct().ToList();

            // Types resolve from the output folder and the runtime's own folder, with the core
            // library named so that the context can find object.
            string[] paths = Directory.GetFiles(Folder, "*.dll").Concat(Directory.GetFiles(Path.GetDirectoryName(typeof(object).Assembly.Location), "*.dll")).ToArray();
            using (MetadataLoadContext metadata = new MetadataLoadContext(new PathAssemblyResolver(paths), typeof(object).Assembly.GetName().Name))
            {
                // the business logic, and the framework's own HART command handlers
                Assembly[] assemblies = new[] { "DTMWPGBL", "SOLRELIO.HART" }.Select(metadata.LoadFromAssemblyName).ToArray();
                foreach (var type in named)
                {
                    // The first assembly that declares the type wins.
                    Type found = assemblies.Select(assembly => assembly.GetType(type.Item1)).FirstOrDefault(candidate => candidate != null);
                    // The kind is matched against base class names only, never the type's own
                    // name.
                    Assert.True(found != null && Bases(found).Contains(type.Item2), type.Item1 + " is no " + type.Item2);
                    // Constructors are compared by parameter type short names joined with commas;
                    // a constructor taking one ILogger gives ILogger.
                    Assert.Contains(constructors[type.Item2], found.GetConstructors().Select(constructor => string.Join(",", constructor.GetParameters().Select(parameter => parameter.ParameterType.Name))));
                }
                // The reverse check: every non-abstract business logic class derived from a listed
                // kind must be named by some configuration.
                IEnumerable<Type> classes = assemblies[0].GetTypes().Where(found => !found.IsAbstract && Bases(found).Any(constructors.ContainsKey));
                Assert.All(classes, found => Assert.Contains(found.FullName, named.Select(type => type.Item1)));
            }
        }

        /// <summary>Names of the base classes, as far as the assemblies at hand resolve them (WPF's are not here).</summary>
        private static List<string> Bases(Type type)
        {
            List<string> bases = new List<string>();
            // A base type in an assembly the resolver cannot find throws FileNotFoundException,
            // which ends the walk with the names collected so far.
            try
            {
                for (Type current = type.BaseType; current != null; current = current.BaseType)
                    bases.Add(current.Name);
            }
            catch (FileNotFoundException)
            {
            }
            return bases;
        }

        /// <summary>The pages a page class names: next pages, flows, abort and error pages.</summary>
        private static IEnumerable<string> PagesNamedBy(string source)
        {
            // The literal first argument of these calls, plus every literal in the arguments of a
            // LoadAbortOrErrorPageAfter call, up to the closing parenthesis before the next
            // semicolon.
            return Literals(source, @"(?:AddMethodPage|RemovePage|ProcessAbortMethod|AddAbortMethod|RemoveAbortMethod|callback)\(\s*")
                .Concat(Regex.Matches(source, @"LoadAbortOrErrorPageAfter\w+\(([^;]*)\)").Cast<Match>().SelectMany(m => Literals(m.Groups[1].Value, "")));
        }

        private static IEnumerable<string> Literals(string text, string before)
        {
            // Only identifier-like literals directly after the before pattern match, so a string
            // with spaces or a dot is never returned; with an empty pattern, every such literal in
            // text counts.
            return Regex.Matches(text, before + @"""([A-Za-z_]\w*)""").Cast<Match>().Select(m => m.Groups[1].Value);
        }

        private static IEnumerable<IConfigurationElement> Descendants(IConfigurationElement element)
        {
            // Depth first, each child before its own descendants; the element itself is not
            // included.
            return element.Children.SelectMany(child => new[] { child }.Concat(Descendants(child)));
        }

        private static IEnumerable<string> Sources(string project)
        {
            DirectoryInfo folder = new DirectoryInfo(Folder);
            // The output folder must lie below the folder holding DTMWPG.sln.
            while (!File.Exists(Path.Combine(folder.FullName, "DTMWPG.sln")))
                folder = folder.Parent;
            // Only the .cs files directly in the project's src folder are returned, not those in
            // subfolders.
            return Directory.GetFiles(Path.Combine(folder.FullName, project, "src"), "*.cs");
        }

        private static Dictionary<string, string> ReadClasses()
        {
            Dictionary<string, string> classes = new Dictionary<string, string>();
            foreach (string text in Sources("DTMWPGBL").Select(File.ReadAllText))
            {
                // Each class runs from its class keyword to the next class keyword in the same
                // file, or to the end of the file, so a nested class cuts the text of its outer
                // class short.
                MatchCollection declarations = Regex.Matches(text, @"\bclass\s+(\w+)");
                for (int i = 0; i < declarations.Count; i++)
                {
                    int end = i + 1 < declarations.Count ? declarations[i + 1].Index : text.Length;
                    // A class name that is declared again, in this file or a later one, overwrites
                    // the earlier text.
                    classes[declarations[i].Groups[1].Value] = text.Substring(declarations[i].Index, end - declarations[i].Index);
                }
            }
            return classes;
        }
    }
}
