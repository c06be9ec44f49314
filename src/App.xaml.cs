/*
 * Chooses production or development mode from the first command-line argument, records the inverse
 * flag in AppState under "development", then shows a ProductionWindow, possibly opening a project
 * from the arguments, or a DevelopmentMainWindow.
 */
namespace mset
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        static bool IsProduction = true;

        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            string[] args = System.Environment.GetCommandLineArgs();
            // GetCommandLineArgs puts the executable path in args[0], so args[1] is the first user
            // argument.
            if (args.Length >= 2)
            {
                switch (args[1])
                {
                    case "production":
                        IsProduction = true;
                        break;
                    case "development":
                        IsProduction = false;
                        break;
                    // Any other first argument, such as a project path, keeps production mode.
                    default:
                        IsProduction = true;
                        break;
                }
            }
            else
                IsProduction = true;

            // The stored value is true only when args[1] was exactly "development".
            mset.AppState.SetValue("development", !IsProduction);
            
            if (IsProduction)
            {
                ProductionWindow mainWindow = new ProductionWindow();
                if (args.Length > 0)
                {
                    // With three or more entries args[2] is opened as the project; with exactly
                    // two, args[1] is, unless it is the "production" keyword.
                    if (args.Length >= 3)
                    {
                        if (!string.IsNullOrEmpty(args[2]))
                        {
                            mainWindow.OpenProject(args[2]);
                        }
                    }
                    else if (args.Length >= 2)
                    {
                        // For example, a single argument "p" opens project "p", while a lone
                        // "production" opens nothing. "development" never gets here because it
                        // selects the other branch.
                        if (!string.IsNullOrEmpty(args[1]) && args[1] != "production")
                        {
                            mainWindow.OpenProject(args[1]);
                        }
                    }
                }
                mainWindow.Show();
            }
            else
            {
                DevelopmentMainWindow mainWindow = new DevelopmentMainWindow();
                mainWindow.Show();
            }
        }
    }
}
