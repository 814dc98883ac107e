/*
 * Wraps one function so a view can show its name, usage and description. Its insert command hands
 * the wrapper back to the owner's callback.
 */
using System;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.CommonClient.Compiler.Visitors;

namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FunctionEditor
{
	public class FunctionViewModel
	{
		public FunctionViewModel(Function function,Action<FunctionViewModel> insertCallback)
		{
			Function = function;
			InsertCallback = insertCallback;
		}

		private Function Function { get; }
		private Action<FunctionViewModel> InsertCallback { get; set;}


		public string Name => Function.Name;
		public string Usage => Function.Usage;
		public string Description => Function.Description;

		/// <summary>
		/// A new command is created on each read. Executing it passes this wrapper to the callback,
		/// which the owner uses to insert Usage.
		/// </summary>
		public RelayCommand InsertCommand => new RelayCommand(InsertFunction);
		private void InsertFunction()
		{
			InsertCallback(this);
		}
	}
}
