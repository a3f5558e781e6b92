/*
 * Runs one title plug-in end to end from the command line. Main loads the first concrete
 * [IsTitlePlugin] class of the given assembly, feeds it its settings element from the project XML,
 * shows the optional dialogs and checks its template. It then hands over the timer service and the
 * command-line player selection before Play runs it. Play wires the animation events to a shared
 * stopped event and the FIFO variable, plays frames before and after Stop, and always aborts and
 * deinitialises the plug-in. Last, Main prints the settings the plug-in saves. Exit codes are 2
 * for bad usage, 1 for no plug-in class and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using SLGetFENVEREXInfoNS;
using TitlePluginsInterfaces;

namespace TitlePluginHostExample
{
    /// <summary>
    /// The title host's part, in short: finds the [IsTitlePlugin] class of a plug-in assembly,
    /// hands it the project path, its settings element, the timer object and a player selection,
    /// checks its template, initialises and starts it, plays the frames of its FIFO, stops it,
    /// deinitialises it and prints its saved settings.
    /// Usage: TitlePluginHostExample plugin.dll project.xml [team:number ...] [-pool] [-configure]
    /// (-pool: the plug-in takes its FIFO from the host's FifoPool, when it is an IFifoPoolUser;
    /// -configure: the plug-in's configuration dialog is shown after its settings are loaded).
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// How long frames are played between Start and Stop.
        /// </summary>
        private static readonly TimeSpan s_showTime = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Upper bound for playing out after Stop, so a plug-in that never reports being stopped
        /// still ends the run.
        /// </summary>
        private static readonly TimeSpan s_stopTimeout = TimeSpan.FromSeconds(10);

        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: TitlePluginHostExample plugin.dll project.xml [team:number ...] [-pool] [-configure]");
                return 2;
            }
            ITitlePlugin plugin = CreatePlugin(args[0]);
            if (plugin == null)
            {
                Console.Error.WriteLine("{0} holds no [IsTitlePlugin] class.", args[0]);
                return 1;
            }
            Console.WriteLine("{0}: {1}", plugin.Name, plugin.Description);

            // A full path, so the directory given as project path is absolute even when the
            // argument is relative.
            string projectFile = Path.GetFullPath(args[1]);
            XmlDocument project = new XmlDocument();
            project.Load(projectFile);
            // The settings element is found or appended only in memory; the project file on disk
            // is never written back.
            XmlElement settings = FindSettings(project, plugin.GetType());
            plugin.SetCurrentProjectPath(Path.GetDirectoryName(projectFile));
            // Settings are loaded before the configuration dialog, so the dialog starts from them.
            plugin.Load(settings);
            if (args.Contains("-configure"))
            {
                bool bConfigured;
                plugin.ShowConfigDialog(null, out bConfigured);
            }
            CheckTemplate(plugin);

            SLGetFENVEREXInfo timer = new SLGetFENVEREXInfo();
            // The service is started before the plug-in gets it, and the finally block releases it
            // even when Play or the selection throws.
            timer.InitService();
            try
            {
                // The ITimerUser cast selects that interface's SetTimerObject rather than the one
                // on ITitlePlugin.
                if (plugin is ITimerUser)
                    ((ITimerUser)plugin).SetTimerObject(timer);
                else
                    plugin.SetTimerObject(timer);

                // Arguments after the two files that don't start with "-" are players; for example
                // "0:10 -pool 1:7" gives two players.
                SelectedPlayers selection = new SelectedPlayers(args.Skip(2).Where(a => !a.StartsWith("-")));
                // ITitleDataObjectUser wins over ITitlePlugin3; a plug-in with neither gets no
                // selection.
                if (plugin is ITitleDataObjectUser)
                    ((ITitleDataObjectUser)plugin).SetDataObject(selection);
                else if (plugin is ITitlePlugin3)
                    ((ITitlePlugin3)plugin).SetDataObject(selection);

                Play(plugin, args.Contains("-pool"));
            }
            finally
            {
                timer.ReleaseService();
            }

            // A fresh element, so the printed XML holds only what Save writes and not the
            // project's old settings.
            XmlElement saved = project.CreateElement("Plugin");
            saved.SetAttribute("Type", plugin.GetType().FullName);
            plugin.Save(saved);
            Console.WriteLine("Settings: {0}", saved.OuterXml);
            return 0;
        }

        private static ITitlePlugin CreatePlugin(string assemblyFile)
        {
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(assemblyFile));
            // Takes the first match in the assembly's type order; the attribute must be on the
            // class itself, since inherited ones aren't searched.
            Type type = assembly.GetTypes().FirstOrDefault(t => !t.IsAbstract
                && t.IsDefined(typeof(IsTitlePluginAttribute), false)
                && typeof(ITitlePlugin).IsAssignableFrom(t));
            // Activator.CreateInstance needs a public parameterless constructor.
            return type == null ? null : (ITitlePlugin)Activator.CreateInstance(type);
        }

        /// <summary>The project's &lt;Plugin Type="full class name"&gt; element of this plug-in (added when missing).</summary>
        private static XmlElement FindSettings(XmlDocument project, Type pluginType)
        {
            // GetElementsByTagName searches every descendant, not only the root's children, and
            // the first matching Type wins.
            foreach (XmlElement element in project.DocumentElement.GetElementsByTagName("Plugin"))
            {
                if (element.GetAttribute("Type") == pluginType.FullName)
                    return element;
            }
            XmlElement added = project.CreateElement("Plugin");
            added.SetAttribute("Type", pluginType.FullName);
            project.DocumentElement.AppendChild(added);
            return added;
        }

        private static void CheckTemplate(ITitlePlugin plugin)
        {
            List<AbsentElementDesc> elements = new List<AbsentElementDesc>();
            PluginState state;
            // ITitlePlugin2 is tried before IXamlChecker; a plug-in with neither prints nothing.
            if (plugin is ITitlePlugin2)
                ((ITitlePlugin2)plugin).CheckXAML(elements, out state);
            else if (plugin is IXamlChecker)
                ((IXamlChecker)plugin).CheckXAML(elements, out state);
            else
                return;
            Console.WriteLine("Template check: {0}", state);
            // Only absent elements are listed, and critical ones are marked as required.
            foreach (AbsentElementDesc element in elements.Where(e => !e.Present))
                Console.WriteLine("  absent{0}: {1}", element.Critical ? " (required)" : string.Empty, element.Description);
        }

        /// <summary>Starts the title, plays its frames for a while, stops it and plays it out.</summary>
        private static void Play(ITitlePlugin plugin, bool useFifoPool)
        {
            // Manual-reset, so once either stop event sets it, the play-out predicate keeps seeing
            // it set.
            ManualResetEvent stopped = new ManualResetEvent(false);
            // Assigned by GetFifo only after Start; the pause and stop-at-frame handlers below use
            // it.
            Fifo fifo = null;
            plugin.OnTitleAnimationError += (s, e) => Console.Error.WriteLine("Error: {0}", e.Message);
            plugin.OnTitleAnimationRunning += s => Console.WriteLine("Appearance");
            plugin.OnTitleAnimationRun += s => Console.WriteLine("Idle");
            plugin.OnTitleAnimationStopping += s => Console.WriteLine("Disappearance");
            plugin.OnTitleAnimationStopped += s => stopped.Set();
            if (plugin is TitlePluginBase)
                ((TitlePluginBase)plugin).OnTitleAnimationFIFOStop += (s, bStop, frame) => Console.WriteLine(bStop ? "Held until take" : "Taken");
            if (plugin is ITitlePlugin3)
            {
                ITitlePlugin3 plugin3 = (ITitlePlugin3)plugin;
                plugin3.OnTitleAnimationPaused += (s, bPause, frame) =>
                {
                    if (bPause) fifo.PauseAtFrame(frame); else fifo.UnpauseFrames();
                };
                plugin3.OnTitleAnimationStoppedAtFrame += (s, frame) =>
                {
                    fifo.StopAtFrame(frame);
                    stopped.Set();
                };
            }

            // The pool is handed over before Initialize.
            if (useFifoPool && plugin is IFifoPoolUser)
                ((IFifoPoolUser)plugin).SetFifoPool(new FifoPool(10, 4));
            // Two threads on a multi-processor machine, one otherwise.
            plugin.Initialize(Environment.ProcessorCount > 1 ? 2 : 1, 10);
            try
            {
                bool bOk;
                // Run-time configuration is offered before Start.
                if (plugin.SupportedRunTimeConfig)
                    plugin.ShowRunTimeConfigDialog(null, true, out bOk);

                plugin.Start();
                plugin.GetFifo(out fifo);
                PressShortCuts(plugin);
                // The predicate is always false, so this phase lasts the full show time.
                int frames = PlayFrames(fifo, () => false, s_showTime);
                // Take lets a TitlePluginBase go on past a frame it holds, as its FIFO stop event
                // reports.
                if (plugin is TitlePluginBase)
                    ((TitlePluginBase)plugin).Take();
                plugin.Stop();
                // Ends once the plug-in has stopped and no frame is ready, so the FIFO is drained,
                // or when the stop timeout passes.
                frames += PlayFrames(fifo, () => stopped.WaitOne(0) && !fifo.HasReadyEvent.WaitOne(0), s_stopTimeout);
                Console.WriteLine("{0} frames of {1}x{2} played.", frames, fifo.Width, fifo.Height);
            }
            finally
            {
                // Called after a normal stop too, and before Deinitialize.
                plugin.Abort();
                plugin.Deinitialize();
            }
        }

        /// <summary>Presses each short-cut key that the plug-in offers (003: a goal for each team).</summary>
        private static void PressShortCuts(ITitlePlugin plugin)
        {
            ITitlePluginWithShortCut shortCuts = plugin as ITitlePluginWithShortCut;
            if (shortCuts == null)
                return;
            List<Tuple<string, ShortCutKey>> keys = new List<Tuple<string, ShortCutKey>>();
            shortCuts.GetSupportedShortCuts(keys);
            foreach (Tuple<string, ShortCutKey> key in keys)
            {
                // Each offered key is pressed once, in the order the plug-in returns them.
                Console.WriteLine("Short-cut {0}: {1}", key.Item2.Key, key.Item1);
                shortCuts.ProcessShortCut(key.Item2);
            }
        }

        /// <summary>Takes the FIFO's frames at the frame rate until done or the time is up.</summary>
        private static int PlayFrames(Fifo fifo, Func<bool> done, TimeSpan time)
        {
            int count = 0;
            Stopwatch watch = Stopwatch.StartNew();
            // The predicate is checked before each poll, so a done state already true plays no
            // frame.
            while (!done() && watch.Elapsed < time)
            {
                byte[] frame;
                int shot;
                // A poll with no ready frame still sleeps one frame duration, so the count is at
                // most the elapsed time divided by that duration.
                if (fifo.GetReadyBuffer(out frame, out shot))
                {
                    count++;
                    // Each taken buffer goes back to the FIFO so it can be filled again.
                    fifo.ReleaseBuffer(frame);
                }
                Thread.Sleep(Constants.s_frameDuration);
            }
            return count;
        }
    }

    /// <summary>The host's player selection: the players given on the command line as team:number.</summary>
    internal class SelectedPlayers : ITitleDataObject
    {
        private readonly List<PlayerDesc> _players = new List<PlayerDesc>();

        public SelectedPlayers(IEnumerable<string> players)
        {
            foreach (string player in players)
            {
                // For "1:23", TeamId is 1 and PlayerNumber 23; a third part is ignored, and a
                // missing or non-numeric part throws.
                string[] parts = player.Split(':');
                _players.Add(new PlayerDesc { TeamId = int.Parse(parts[0]), PlayerNumber = int.Parse(parts[1]) });
            }
        }

        public void GetSelectedPlayers(List<PlayerDesc> players)
        {
            // Appends without clearing, so entries already in the caller's list stay.
            players.AddRange(_players);
        }

        /// <summary>
        /// The plug-in type is ignored: every caller gets the same selection.
        /// </summary>
        public void GetSelectedPlayers(List<PlayerDesc> players, Type pluginType)
        {
            GetSelectedPlayers(players);
        }

        /// <summary>
        /// The plug-in type and selection id are ignored, as in the other overloads.
        /// </summary>
        public void GetSelectedPlayers(List<PlayerDesc> players, Type pluginType, Guid selectionId)
        {
            GetSelectedPlayers(players);
        }

        public void RegisterType(TypeDesc typeDesc)
        {
            // Registration is only printed; the selection never changes with it.
            Console.WriteLine("Selection type: {0}, up to {1} players", typeDesc.FriendlyName, typeDesc.MaxSelectedPlayers);
        }
    }
}
