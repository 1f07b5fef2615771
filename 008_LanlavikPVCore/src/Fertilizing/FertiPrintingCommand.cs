using System;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common.Printing;
using Lanlavik.Windows;
using Lanlavik.PV.Core.Fertilizing.Printing;

namespace Lanlavik.PV.Core.Fertilizing
{
	/// <summary>
	/// Classe de gestion des commandes de l'impression de la saisie des apports
	/// </summary>
	public static class FertiPrintingCommand
	{
		/// <summary>
		/// The command is created lazily on first access and reused afterwards.
		/// </summary>
		private static DelegateCommand _fertilizingSchemeprintingCommand;
		/// <summary>
		/// commande pour renvoyer l'objet de la commande d'impression d'un plan de fumure.
		/// </summary>
		public static DelegateCommand FertilizingSchemePrintingCommand
		{
			get
			{
				if (_fertilizingSchemeprintingCommand == null)
				{
					// This command's parameter is a DocumentCodes value, while PrintingCommand's
					// parameter is a FertiPrintings value.
					_fertilizingSchemeprintingCommand = new DelegateCommand("FertilizingSchemePrintingCommand",
															 typeof(FertiPrintingCommand),
															 FertilizingSchemePrintingCommand_Execute,
															 PrintingCommand_CanExecute);
				}

				return _fertilizingSchemeprintingCommand;
			}
		}
		/// <summary>
		/// Action de clic sur le bouton 'Impression du plan de fumure' de l'écran de saisie des apports.
		/// </summary>
		/// <param name="parameter">Type d'impression.</param>
		static void FertilizingSchemePrintingCommand_Execute(object parameter)
		{
			// The cast throws if the parameter is not a DocumentCodes value.
			ExecuteCommand(FertiPrintings.FertilizingScheme, (DocumentCodes)parameter);
		}


		private static DelegateCommand _printingCommand;
		/// <summary>
		/// commande pour renvoyer l'objet de la commande d'impression de la saisie des apports.
		/// </summary>
		public static DelegateCommand PrintingCommand
		{
			get
			{
				if (_printingCommand == null)
				{
					_printingCommand = new DelegateCommand("PrintingCommand",
															 typeof(FertiPrintingCommand),
															 PrintingCommand_Execute,
															 PrintingCommand_CanExecute);
				}

				return _printingCommand;
			}
		}

		/// <summary>
		/// Both commands share this check: a null parameter disables the button.
		/// </summary>
		static bool PrintingCommand_CanExecute(object parameter)
		{
			if (parameter == null)
				return false;

			return CanPrint();
		}
		/// <summary>
		/// Action de clic sur un bouton d'impression de l'écran de saisie des apports.
		/// </summary>
		/// <param name="parameter">Type d'impression.</param>
		static void PrintingCommand_Execute(object parameter)
		{
			// DocumentCodes.None makes the printer keep the default document code.
			ExecuteCommand((FertiPrintings)parameter, DocumentCodes.None);
		}

		static bool CanPrint()
		{
			// Printing is possible only while the input form exists and has at least one current
			// item; a null or empty list disables it.
			if (!InputFertiFormProxy.Instance.HasInstance()) { return false; }
			var inputFertiForm = (InputFertiForm)InputFertiFormProxy.Instance.GetInstance();

			if (inputFertiForm.Module.CurrentItems != null &&
				inputFertiForm.Module.CurrentItems.Count != 0)
			{
				return true;
			}

			return false;
		}

		private static void ExecuteCommand(FertiPrintings fertiPrintings,
										  DocumentCodes documentCodes)
		{
			// This relies on CanExecute having confirmed that a form instance exists.
			var fertiPrinter = new FertiPrinter((InputFertiForm)InputFertiFormProxy.Instance.GetInstance());
			fertiPrinter.Print(fertiPrintings, documentCodes);
		}
	}
}
