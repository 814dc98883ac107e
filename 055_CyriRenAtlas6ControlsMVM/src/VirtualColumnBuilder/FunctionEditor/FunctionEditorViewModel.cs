/*
 * Builds the list of insertable functions, sorted by name, from the global function table. It
 * restores the selection made in the last dialog opened. When a function's insert command fires,
 * only the function's usage text is forwarded to the supplied callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using CyriRen.Atlas6.CommonClient.Compiler.Visitors;


namespace CyriRen.Atlas6.Controls.MVM.VirtualColumnBuilder.FunctionEditor
{

	public class FunctionEditorViewModel : ViewModelBase
	{
		public FunctionEditorViewModel(CreateFunctionDelegate create,Action<string> insertCallback)
		{
			InsertCallback = insertCallback;
			// Each function view model gets InsertFunction as its callback, so insertion is routed
			// back through this view model.
			Functions = Function.Functions.Values.Select(f =>create(f,InsertFunction)).OrderBy(f => f.Name).ToList();
			// A remembered name that no longer matches a function falls back to the first
			// function. An empty list leaves the selection null.
			if(!String.IsNullOrWhiteSpace(_lastSelectedFunctionName))
				SelectedFunction = Functions.FirstOrDefault(f => f.Name.Equals(_lastSelectedFunctionName)) ??
				                   Functions.FirstOrDefault();
		    SelectedFunction = SelectedFunction ?? Functions.FirstOrDefault();
		}

		private Action<string> InsertCallback { get; }
		private void InsertFunction(FunctionViewModel function)
		{
			InsertCallback(function.Usage);
		}

		public List<FunctionViewModel> Functions { get; }

		/// <summary>
		/// Static, so the last choice is shared by every instance and outlives each dialog.
		/// </summary>
		static string _lastSelectedFunctionName;

		FunctionViewModel _selectedFunction;
		public FunctionViewModel SelectedFunction
		{
			get => _selectedFunction;
			set
			{
				Set(()=>SelectedFunction,ref _selectedFunction,value);
				// Null assignments do not erase the remembered name.
				if (value != null)
					_lastSelectedFunctionName = value.Name;
			}
		}
	}

}
