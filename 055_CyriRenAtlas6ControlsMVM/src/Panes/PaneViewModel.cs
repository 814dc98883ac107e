/*
 * Manages what a task pane shows. PaneViewModel holds the current content view model and a back
 * stack, and PaneItemViewModel is a titled page that ShowDialog places into it. Each ShowDialog
 * pushes the previous content onto History before replacing it, and GoBack pops that content back
 * through the Content setter. Setting Content raises change notification and then calls Update, so
 * content that listens can refresh itself; a PaneItemViewModel passes that refresh on to a wrapped
 * BuilderBaseViewModel.
 */
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CyriRen.Atlas6.Controls.MVM.Panes.Builders;

namespace CyriRen.Atlas6.Controls.MVM.Panes
{
	public class PaneViewModel : ViewModelBase, IViewPopup
	{
		/// <summary>
		/// Back stack of earlier contents, one entry per ShowDialog made while content was set.
		/// Closing the pane clears Content but leaves this stack untouched.
		/// </summary>
		private readonly Stack<ViewModelBase> _history = new Stack<ViewModelBase>();
		private ViewModelBase _content;
		private bool _isOpen;

		public ViewModelBase Content
		{
			get
			{
				return _content;
			}
			set
			{
				SetContent(value, true);
			}
		}

		/// <summary>
		/// With isUpdate false the content is replaced and the change notification is raised, but
		/// Update is not called on the new content.
		/// </summary>
		public void SetContent(ViewModelBase content, bool isUpdate)
		{
			Set(() => Content, ref _content, content);
			if (isUpdate)
			{
				Update();
			}
		}

		public Stack<ViewModelBase> History
		{
			get { return _history; }
		}


		public void Update()
		{
			if (Content != null)
			{
				var updateListener = Content as IUpdateListener;
				if (updateListener != null)
				{
					updateListener.Update();
				}
			}
		}

		public void ShowDialog(ViewModelBase content)
		{
			var current = Content;
			if (current != null)
			{
				History.Push(current);
			}

			var pane = new PaneItemViewModel(this, content, "Format column");
			Content = pane;
		}

		public PaneItemViewModel ShowDialog(string title)
		{
			var current = Content;
			if (current != null)
			{
				History.Push(current);
			}

			var pane = new PaneItemViewModel(this, title);
			Content = pane;
			return pane;
		}

		public void GoBack()
		{
			// Stack.Pop throws InvalidOperationException when the stack is empty, so callers check
			// CanGoBack first. BackCommand does this through its can-execute.
			Content = History.Pop();
		}

		public bool CanGoBack()
		{
			return History.Any();
		}

		public bool IsOpen
		{
			get { return _isOpen; }
			set
			{
				Set(() => IsOpen, ref _isOpen, value);
				if (!IsOpen)
				{
					Content = null;
				}
			}
		}
	}

	/// <summary>
	/// Pane containing builder and backable to its preceding pane
	/// </summary>
	public class PaneItemViewModel : ViewModelBase, IUpdateListener
	{
		private readonly PaneViewModel _pane;
		private string _title;

		public PaneItemViewModel(PaneViewModel pane, ViewModelBase content, string title)
		{
			_pane = pane;
			Content = content;
			Title = title;
		}

		public PaneItemViewModel(PaneViewModel pane, string title)
		{
			_pane = pane;
			Title = title;
		}

		public string Title
		{
			get { return _title; }
			set { Set(() => Title, ref _title, value); }
		}

		public ViewModelBase Content { get; set; }

		public RelayCommand BackCommand
		{
			get
			{
				// A new command is built on every read. Its can-execute looks at History at the
				// moment it is evaluated.
				return new RelayCommand(() =>
				{
					_pane.GoBack();
				}, () => _pane.CanGoBack());
			}
		}

		public void Update()
		{
			var value = Content as BuilderBaseViewModel;
			if (value != null)
			{
				value.OnQueryChanged();
			}
		}
	}
}
