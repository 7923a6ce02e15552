using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.Messaging;
using RENBERA.PDFSignerPlus;
using RENBERA.PDFSignerPlus.Classes;
using RENBERA.PDFSignerPlus.Classes.GlobalSettings;
using RENBERA.PDFSignerPlus.Classes.ManageLicences;
using RENBERA.PDFSignerPlus.Classes.Settings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings;
using RENBERA.PDFSignerPlus.Classes.Settings.ProfileSettings.PAdES;
using RENBERA.PDFSignerPlus.Classes.Settings.TSPSettings;
using RENBERA.PDFSignerPlus.Classes.WPF;
using RENBERA.PDFSignerPlus.Helpers;
using RENBERA.PDFSignerPlus.Helpers.Messages;
using RENBERA.PDFSignerPlus.Utils;
using RENBERA.PDFSignerPlus.Utils.Mvvm;
using RENBERA.PDFSignerPlus.ViewModel;
using RENBERA.PDFSignerPlus.ViewModel.Dialogs;
using RENBERA.PDFSignerPlus.Views.Dialogs;
using RENBERA.Signing.Helpers;
using GemBox.Document;
using SBBaseClasses;

namespace PDFSignerPlus {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {
		/// <summary>
		/// File paths to sign right after startup; null or empty means the app starts without
		/// signing anything.
		/// </summary>
		public string[] filesForSignFromStart;

		/// <summary>
		/// Startup order matters: culture and exception logging come first, then settings in
		/// dependency order, then the window, then the conversions that need both the loaded
		/// settings and the qualified certificate list.
		/// </summary>
		protected override void OnStartup( StartupEventArgs e ) {
			base.OnStartup( e );
			// Only this startup thread gets the cs-CZ culture, so dates and numbers formatted on
			// it use Czech rules.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
			Thread.CurrentThread.CurrentUICulture = new CultureInfo( "cs-CZ" );

			SetupWPFExceptionHandling();

			DispatcherHelper.Initialize();
			RegisterGlobalMessages();

			using ( new OverrideCursor( Cursors.AppStarting ) ) {
				// The qualified certificate list loads on a worker thread while settings load and
				// the window is built, and is joined before any later startup step.
				var taskQCAListReload = new Task( () => {
					QCAManager.Get_Default().Reload( Helper_Folder_Files.Get_File_TSL_CZ() );
				} );
				taskQCAListReload.Start();
				// Načti nastavení TSPs a Profilů

				try {
					// Nejprve musíme načíst TSP
					InitTSPs();
					// potom profily kvůli závislostem
					InitProfiles();

					InitGlobalSettings();
				}
				catch ( Exception ex ) {
					// A failure loading TSPs, profiles or global settings is logged, and the
					// process then ends with exit code 1.
					LogUnhandledException( ex, "OnStartup()" );
					MessageBox.Show( "Načtení profilů selhalo.", "Chyba", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel, MessageBoxOptions.DefaultDesktopOnly );
					RENBERA.PDFSignerPlus.Startup.ExitImmediately( 1 );
				}

				// Musím načíst OKNO, protože tam je MessagesWindow.Initialize();
				MainViewModel mainViewModel = new MainViewModel();
				// Created before waiting for the certificate list, so the window exists even if
				// that wait fails.
				MainWindow = new MainWindow( mainViewModel );

				try {
					// Čekej na kvalifikované certifikáty
					taskQCAListReload.Wait();
				}
				catch ( Exception ex ) {
					LogUnhandledException( ex, "OnStartup()" );
					// Task.Wait rethrows a task fault wrapped in AggregateException; only a
					// faulted reload exits, and other wait failures are just logged.
					if ( taskQCAListReload.IsFaulted ) {
						MessageBox.Show( "Načtení kvalifikovaných certifikátů selhalo.", "Chyba", MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.Cancel, MessageBoxOptions.DefaultDesktopOnly );
						RENBERA.PDFSignerPlus.Startup.ExitImmediately( 1 );
					}
				}

				// TSP data is converted before profiles, matching the load order above.
				var converter = new ConverterOldTSPData();
				converter.CheckAndConvert();

				var converterP = new ConverterOldProfilesToNewPades();
				converterP.CheckAndConvert();

				// Runs after both converters, so converted profiles are corrected too.
				this.CorrectPDF_ProfileAddValidationData();

				SettingsManager.AddDefaultProfileIfNotExist();
				var licenceManager = SimpleInjectorConfiguration.GetInstance<ILicenceManager>();
				var info = licenceManager.Get_ValidityInfo();
				// Pro profiles are added only for a PdfSignerPlus licence or a trial.
				if(info.IsLicenceType( eLicenceType.PdfSignerPlus ) || info.IsTrial)
				SettingsManager.AddProProfilesIfAnyExist();

                // From here on, the application exits when the main window closes.
                ShutdownMode = ShutdownMode.OnMainWindowClose;
			}

			MainWindow.Show( );

			// Sent after Show so the main view model is alive to receive it; the token limits
			// delivery to this window's view model.
			if ( filesForSignFromStart != null && filesForSignFromStart.Length > 0 ) {
				var MessageStartSignFiles = new MainViewModel.Message_StartSignFiles() {
					Files = filesForSignFromStart
				};
				_messenger.Send( new RENBERA.PDFSignerPlus.UtilsMvvm.TokenMessage<MainViewModel.Message_StartSignFiles>( ( (MainWindow) MainWindow ).VMTokenId, MessageStartSignFiles ) );
			}

		}

		protected override void OnLoadCompleted( NavigationEventArgs e ) {
			base.OnLoadCompleted( e );



		}

		/// <summary>
		/// WeakReferenceMessenger keeps only weak references to recipients; the App instance lives
		/// for the whole run, so its registration does too.
		/// </summary>
		IMessenger _messenger = WeakReferenceMessenger.Default;

		/// <summary>
		/// Registered before any settings load, so dialog messages sent during startup are handled.
		/// </summary>
		void RegisterGlobalMessages() {
			_messenger.Register<App, ShowMessageDialogMessage>( this, ( r, m ) => NotificationMessageReceived( m ) );
		}

		/// <summary>
		/// Always saves after loading, so a missing file gets created and the version stamp and
		/// corrected values are written back.
		/// </summary>
		void InitGlobalSettings() {
			GlobalSettings.Current.Set_FileNameForSave(GlobalSettings.Get_Default_FileForSave() );
			try {
				// Načti nastavení z disku a pokud se nepodaří je načíst, ukaž hlášku, jestli je chceš smazat
				// Pokud ano, vytvoří default, pokud ne, skonči
				GlobalSettings.Current.LoadSettings( );
			}
			catch ( GlobalSettingsException ex ) {
				// Zpráva už je vyhozena
				DispatcherHelper.CheckInvokeOnUI( ( ) => {
					var msgBxResult = MessageBox.Show( "Nastala chyba při načítání globálního nastavení aplikace."
						+ " Globální nastavení je buť poškozené, nebo není kompatibilní s touto verzí programu.\n\n"
						+ " Přejete si soubor opravit? (původní globální nastavení bude smazáno)", "", MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly );

					if ( msgBxResult == MessageBoxResult.Yes ) {
						LogGlobal.Get().LogWarning( "ErrorLoadingGlobalSettings", ex );
						// LoadSettings throws before replacing its settings object, so this
						// overwrites the damaged file with the defaults held since construction.
						GlobalSettings.Current.SaveSettings( );
					}
					else {
						LogGlobal.Get().LogFatal( "ErrorLoadingGlobalSettings", ex );
						RENBERA.PDFSignerPlus.Startup.ExitImmediately( 1 );
					}
				} );
			}
			// Tohle zajisté vrací vždy soubor, tj. nepadne to 
			GlobalSettings.Current.SaveSettings( );
		}

		/// <summary>
		/// Answering Yes overwrites the damaged file with the profiles held in memory; No exits
		/// with code 1.
		/// </summary>
		void InitProfiles( ) {
			ProfileSettings.Current.Set_FileNameForSave(ProfileSettings.Get_Default_FileForSave() );
			try {
				// Načti nastavení z disku a pokud se nepodaří je načíst, ukaž hlášku, jestli je chceš smazat
				// Pokud ano, vytvoří default, pokud ne, skonči
				ProfileSettings.Current.LoadSettings( );
			}
			catch ( ProfileSettingsException ex ) {
				// Zpráva už je vyhozena

				DispatcherHelper.CheckInvokeOnUI( ( ) => {
					var msgBxResult = MessageBox.Show( "Nastala chyba při načítání profilů. Profily jsou buť poškozené, nebo nejsou kompatibilní s touto verzí programu.\n\n"
					+ " Přeje te si soubor opravit? (původní profily budou smazány)", "", MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly );

					if ( msgBxResult == MessageBoxResult.Yes ) {
						LogGlobal.Get().LogWarning( "ErrorLoadingProfile", ex );
						ProfileSettings.Current.SaveSettings( );
					}
					else {
						LogGlobal.Get().LogFatal( "ErrorLoadingProfile", ex );
						RENBERA.PDFSignerPlus.Startup.ExitImmediately( 1 );
					}
				} );
			}
		}

		/// <summary>
		/// Same recovery rule as for profiles: Yes overwrites the damaged TSP file, and No exits
		/// with code 1.
		/// </summary>
		static void InitTSPs( ) {
			TSPSettings.Current.Set_FileNameForSave(TSPSettings.Get_Default_FileForSave() );
			try {
				// Načti nastavení z disku a pokud se nepodaří je načíst, ukaž hlášku, jestli je chceš smazat
				// Pokud ano, vytvoří default, pokud ne, skonči
				TSPSettings.Current.LoadSettings( );
			}
			catch ( TSPSettingsException ex ) {
				// Zpráva už je vyhozena
				DispatcherHelper.CheckInvokeOnUI( ( ) => {
					var msgBxResult = MessageBox.Show( "Nastala chyba při načítání nastavení časových razítek."
					+ " Časová razítka jsou buť poškozené, nebo nejsou kompatibilní s touto verzí programu.\n\n"
					+ " Přeje te si soubor opravit? (původní časová razítka budou smazány)", "", MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.DefaultDesktopOnly );

					if ( msgBxResult == MessageBoxResult.Yes ) {
						LogGlobal.Get().LogWarning( "ErrorLoadingTSP", ex );
						TSPSettings.Current.SaveSettings( );
					}
					else {
						LogGlobal.Get().LogFatal( "ErrorLoadingTSP", ex );
						RENBERA.PDFSignerPlus.Startup.ExitImmediately( 1 );
					}
				} );
			}
		}

		/// <summary>
		/// BeginInvoke returns at once, so the sender is not blocked while the modal dialog is
		/// open.
		/// </summary>
		void NotificationMessageReceived( ShowMessageDialogMessage msg ) {
			DispatcherHelper.CheckBeginInvokeOnUI( () => {
				var vm = new MessageViewDialog_ModelView();
				vm.Message.Value = msg.Message;
				vm.Title.Value = "Zpráva";
				// The title stays "Zpráva" unless the message asks for its own.
				if ( msg.UseCustomTitle ) vm.Title.Value = msg.Title;

				MessageBoxDialog window = new MessageBoxDialog();
				window.DataContext = vm;
				window.ShowDialog();
			} );
		}

		[Conditional( "DEBUG" )]
		void SetTraceWPFXamlErrors( ) {
			void SetTrace( TraceSource ts, SourceLevels plevels ) {
				ts.Listeners.Add( new ConsoleTraceListener( ) );
				ts.Listeners.Add( new DebugTraceListener( ) );
				ts.Switch.Level = plevels;
			}
			var levels = SourceLevels.Error;
			PresentationTraceSources.Refresh( );
			SetTrace( PresentationTraceSources.DataBindingSource, levels );
			SetTrace( PresentationTraceSources.FreezableSource, levels );
			SetTrace( PresentationTraceSources.MarkupSource, levels );
			SetTrace( PresentationTraceSources.ResourceDictionarySource, levels );
			SetTrace( PresentationTraceSources.RoutedEventSource, levels );
			SetTrace( PresentationTraceSources.DependencyPropertySource, levels );
			SetTrace( PresentationTraceSources.DocumentsSource, levels );
		}

		/// <summary>
		/// The handler only logs; it leaves Handled unset, so WPF's default unhandled-exception
		/// behaviour still follows.
		/// </summary>
		void SetupWPFExceptionHandling( ) => this.Dispatcher.UnhandledException += ( s, e ) => {
			LogUnhandledException( e.Exception, "Application.Current.DispatcherUnhandledException" );
		};

		/// <summary>
		/// Forwards WPF trace output to the System.Diagnostics.Trace listeners.
		/// </summary>
		public class DebugTraceListener : TraceListener {
			public override void Write( string message ) {
				Trace.Write( message );
			}

			public override void WriteLine( string message ) {
				Trace.WriteLine( message );
			}
		}


		public static void LogUnhandledException( Exception exception, string source ) {
			// SecureBlackbox errors are replaced by a wrapper carrying a readable message for
			// their error code before logging.
			if ( exception is ESecureBlackboxError ) {
				exception = Helper_SBExceptionCodes.GetWrappedErrorMessageByErrorCode( exception as ESecureBlackboxError, true );
			}

			string message = "Unhandled exception (" + source + ")";
			try {
				AssemblyName assemblyName = Assembly.GetExecutingAssembly().GetName();
				message = string.Format( "Unhandled exception in {0} ",
					assemblyName.Name );
			}
			catch ( Exception exc ) {
				Console.Error.WriteLine( string.Format( "m:{0}  ex:{1}", message, exception ) );

				LogGlobal.Get( ).LogFatal( "Exception in LogUnhandledException", exc );
			}
			finally {
				// Runs on every path, so each call writes to stderr and to the fatal log.
				Console.Error.WriteLine( string.Format( "m:{0}  ex:{1}", message, exception ) );

				LogGlobal.Get( ).LogFatal( message, exception );
			}
		}

		/// <summary>
		/// PAdES-LT profiles that include a timestamp but no validation data are switched to
		/// PAdES-T. This runs on every startup and always saves and reloads, even when nothing
		/// changed.
		/// </summary>
		void CorrectPDF_ProfileAddValidationData( ) {
			var pdfMan = ProfileSettings.Current.PAdESManipulator;
			foreach ( var item in pdfMan.Get_Profiles() ) {
				var profilePAdES = ProfileSettings.Current.PAdESManipulator.Get( item.Item2);
				if ( profilePAdES.SignSettings.SigType == SignSettingsVO.eSigType.PAdES_LT ) {
					if ( profilePAdES.SignSettings.TSP_Settings.IncludeTSP ) {
						if ( !profilePAdES.SignSettings.TSP_Settings.AddValidationData ) {
							profilePAdES.SignSettings.SigType = SignSettingsVO.eSigType.PAdES_T;
						}
					}
				}
			}

			// Uložit nastavení
			ProfileSettings.Current.SaveSettings();
			// Načíst, pro aktualizaci ProfileItems;
			ProfileSettings.Current.LoadSettings();
		}


	}
}
