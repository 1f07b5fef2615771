/*
 * Adapts a ToolDistanceHelper to WPF's ICommand for a right-click action. The command is enabled
 * only while a tool is assigned. Executing it runs the tool's setup command when that can run,
 * otherwise its reset command.
 */
using System;
using System.Windows.Input;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Core.Map.UIMapForm;

namespace Lanlavik.PV.Core.Map.UIMapForm
{
	internal class DistanceHelperRightClicCommand : ICommand
	{
		private ToolDistanceHelper _tool;

		public ToolDistanceHelper Tool
		{
			get
			{
				return _tool;
			}
			set
			{
				// CanExecuteChanged is raised only when the assigned tool actually changes.
				if (_tool != value)
				{
					_tool = value;
					OnCanExecuteChanged(EventArgs.Empty);
				}
			}
		}

		public bool CanExecute(object parameter)
		{
			return Tool != null;
		}

		public event EventHandler CanExecuteChanged;

		private void OnCanExecuteChanged(EventArgs e)
		{
			if (this.CanExecuteChanged != null)
			{
				this.CanExecuteChanged(this, e);
			}
		}

		public void Execute(object parameter)
		{
			if (Tool.SetupCommand.CanExecute)
			{
				Tool.SetupCommand.Execute();
			}
			else if (Tool.ResetCommand.CanExecute)
			{
				Tool.ResetCommand.Execute();
			}
		}
	}
}
