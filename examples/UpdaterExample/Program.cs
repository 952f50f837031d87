// Example of a product's update window: it plays IUpdaterGui on the console and runs
// UpdaterManagerAsync, as a product's window would. Its questions are answered on standard input (y/n).
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Ralrilor.Common;
using Ralrilor.Update;

namespace UpdaterExample
{
    /// <summary>
    /// A WinForms form that plays IUpdaterGui on the console. Application.Run shows it, so its Load
    /// event starts the updater and its closing ends Main.
    /// </summary>
    internal class ConsoleUpdaterGui : Form, IUpdaterGui
    {
        /// <summary>
        /// The updater gets this form as its GUI. All its events are wired in the constructor
        /// before Load calls Start.
        /// </summary>
        private readonly UpdaterManagerAsync _updater;
        /// <summary>
        /// Stays null until GuiClose stores the updater's result. FormClosing uses null to tell a
        /// user's close from the end of the update, and Main reads it for the exit code.
        /// </summary>
        private ProcessResult _result;

        public event EventHandler UserClose;

        public ConsoleUpdaterGui()
        {
            Text = "Caltetec Desktop update";
            _updater = new UpdaterManagerAsync(this);
            _updater.ProgressAsync += delegate(object sender, ProgressEventArgs e) { ShowProgress(e); };
            _updater.UpdatesExist += delegate(object sender, UpdatesExistEventArgs e)
            {
                // The update goes on only when the answer is yes. Any other answer sets Cancel.
                e.Cancel = ShowUpdatesExistDialog(e.UpdatesSettings) != UpdateDialogResult.Update;
            };
            _updater.NeedRestart += delegate(object sender, CancelEventArgs e)
            {
                e.Cancel = ShowRebootNeedDialog(new LoggerMessage("The installed updates need a reboot.")) != DialogResult.Yes;
            };
            _updater.NeedSelfUpdate += delegate(object sender, CancelEventArgs e)
            {
                e.Cancel = ShowSelfUpdateNeedDialog(new LoggerMessage(LocalizableMessages.NewSelfUpdatesAreFound.DefaultText)) != DialogResult.Yes;
            };
            _updater.AdminRightsNeed += delegate
            {
                Console.WriteLine("Administrator rights are needed: run the update again as administrator.");
            };
            // When the updater ends, GuiClose stores its result and closes the form, which returns
            // Application.Run.
            _updater.EndAsync += delegate { GuiClose(_updater.UpdateResult); };
            // A close by the user stops the running update.
            UserClose += delegate { _updater.Stop(); };
            FormClosing += delegate(object sender, FormClosingEventArgs e)
            {
                // UserClose is raised only when the form closes before GuiClose has stored a
                // result, so a close that follows the end of the update stops nothing.
                if (_result == null && UserClose != null)
                {
                    UserClose(this, EventArgs.Empty);
                }
            };
            Load += delegate
            {
                // Start runs on Load, so the update begins only once the form's message loop is
                // running.
                ShowCheckingUpdates();
                _updater.Start();
            };
        }

        public ProcessResult Result
        {
            get { return _result; }
        }

        public void GuiClose(ProcessResult result)
        {
            _result = result;
            Console.WriteLine("Update finished: " + result.Message.DefaultText);
            Close();
        }

        public void ShowCheckingUpdates()
        {
            Console.WriteLine("Checking for updates...");
        }

        public UpdateDialogResult ShowUpdatesExistDialog(UpdatesSettings settings)
        {
            return Ask(settings.Description.DefaultText + " Install them?") ? UpdateDialogResult.Update : UpdateDialogResult.DoNotUpdate;
        }

        public DialogResult ShowRebootNeedDialog(LoggerMessage message)
        {
            return Ask(message.ExceptionMessage + " Reboot now?") ? DialogResult.Yes : DialogResult.No;
        }

        public DialogResult ShowSelfUpdateNeedDialog(LoggerMessage message)
        {
            return Ask(message.ExceptionMessage + " Update the updater now?") ? DialogResult.Yes : DialogResult.No;
        }

        public void ShowProgress(ProgressEventArgs args)
        {
            string text = args.Message.DefaultText;
            // With the percent style the message text is followed by Done and a percent sign, so
            // Done 40 gives "text 40%". Otherwise the text is shown alone.
            Console.WriteLine(args.RecommendedStyle == ProgressEventArgs.ProgressStyles.Percents ? text + " " + args.Done + "%" : text);
        }

        private static bool Ask(string question)
        {
            Console.WriteLine(question + " [y/n]");
            string answer = Console.ReadLine();
            // Any answer that starts with y or Y after trimming counts as yes. End of input (null)
            // counts as no.
            return answer != null && answer.Trim().ToLower().StartsWith("y");
        }

        [STAThread]
        private static int Main()
        {
            // The logger is set before the form and its updater are built.
            LoggerBase.Instance = new FileLogger(Assembly.GetExecutingAssembly());
            ConsoleUpdaterGui gui = new ConsoleUpdaterGui();
            Application.Run(gui);
            // Gives 0 only if a result was stored and it reports success. A close before the end
            // of the update leaves the result null and gives 1.
            return gui.Result != null && gui.Result.Sucessfully ? 0 : 1;
        }
    }
}
