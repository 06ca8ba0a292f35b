/*
 * Routes System.Diagnostics.Trace output into a WinForms TextBox or Label by registering itself in
 * Trace.Listeners, marshalling each write onto the control's UI thread through Invoke. A TextBox
 * gets text appended with a rolling 50000-character cap, while a Label has its text replaced by
 * each message.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Swap_Configuration
{
	internal class TextboxTraceListener : TraceListener
	{
		private delegate void StringSendDelegate(string message);

		public enum Category
		{
			None,
			Output,
			AISG
		}

		private TextBox _target;

		private Label _targetLabel;

		private StringSendDelegate _invokeWrite;

		private Category _category;

		public TextboxTraceListener(Category category, TextBox textBox)
		{
			_category = category;
			_target = textBox;
			TraceListenerCollection listeners = Trace.Listeners;
			if (!listeners.Contains(this))
			{
				listeners.Add(this);
			}
			_invokeWrite = SendString;
		}

		/// <summary>
		/// Doesn't join Trace.Listeners; AddListener must be called before it receives any output.
		/// </summary>
		public TextboxTraceListener()
		{
			_target = null;
			_invokeWrite = SendString;
		}

		public void AddListener(Category category, TextBox textBox)
		{
			_category = category;
			_target = textBox;
			TraceListenerCollection listeners = Trace.Listeners;
			if (!listeners.Contains(this))
			{
				listeners.Add(this);
			}
		}

		public void RemoveListener()
		{
			TraceListenerCollection listeners = Trace.Listeners;
			if (listeners.Contains(this))
			{
				// Flushes before leaving the collection so pending output is written first.
				Flush();
				listeners.Remove(this);
			}
		}

		/// <summary>
		/// Label target: each message replaces the label text rather than appending to it.
		/// </summary>
		public TextboxTraceListener(Category category, Label label)
		{
			_category = category;
			_targetLabel = label;
			_target = null;
			TraceListenerCollection listeners = Trace.Listeners;
			if (!listeners.Contains(this))
			{
				listeners.Add(this);
			}
			_invokeWrite = SendStringToLabel;
		}

		public override void Write(string message)
		{
			try
			{
				if (_target != null)
				{
					// Invoke runs the delegate on the control's UI thread; any exception is
					// swallowed so tracing never throws to the caller.
					_target.Invoke(_invokeWrite, message);
				}
				if (_targetLabel != null)
				{
					_targetLabel.Invoke(_invokeWrite, message);
				}
			}
			catch
			{
			}
		}

		public override void WriteLine(string message)
		{
			try
			{
				if (_target != null)
				{
					_target.Invoke(_invokeWrite, message + Environment.NewLine);
				}
				if (_targetLabel != null)
				{
					_targetLabel.Invoke(_invokeWrite, message);
				}
			}
			catch
			{
			}
		}

		public override void Write(string message, string category)
		{
			try
			{
				// Only messages whose category equals the enum name, such as "AISG", pass through.
				if (!(category == _category.ToString()))
				{
					return;
				}
				if (_target != null)
				{
					_target.Invoke(_invokeWrite, message + Environment.NewLine);
				}
				if (_targetLabel != null)
				{
					_targetLabel.Invoke(_invokeWrite, message);
				}
			}
			catch
			{
			}
		}

		private void SendString(string message)
		{
			try
			{
				// Keeps the total at 50000 characters: with 49990 existing and a 20-character
				// message, the last 49980 are kept.
				int length = Math.Min(50000 - message.Length, _target.Text.Length);
				string s = _target.Text.Substring(_target.Text.Length - length, length);
				_target.Text = s + message;
			}
			catch (Exception)
			{
			}
		}

		private void SendStringToLabel(string message)
		{
			_targetLabel.Text = message;
		}
	}
}
