// Stand-in for Microsoft.Office.Core (Office command bars), as the Outlook stand-in hands them
// out: the "Tools" command bar's controls are the items of the host window's Tools menu.
// Only the members that the add-in and the host's window call.
using System;
using System.Collections;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
	public enum MsoControlType
	{
		msoControlButton = 1
	}

	public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

	public class CommandBars
	{
		private Hashtable m_bars = new Hashtable();

		internal CommandBars(MenuStrip menu, params string[] names)
		{
			foreach (string name in names)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(name);
				menu.Items.Add(item);
				m_bars[name] = new CommandBar(item);
			}
		}

		public CommandBar this[object Index]
		{
			get
			{
				CommandBar bar = (CommandBar)m_bars[Index];
				if (bar == null)
					throw new ArgumentException("No command bar " + Index);
				return bar;
			}
		}
	}

	public class CommandBar
	{
		private CommandBarControls m_controls;

		internal CommandBar(ToolStripMenuItem menu)
		{
			m_controls = new CommandBarControls(menu);
		}

		public CommandBarControls Controls
		{
			get { return m_controls; }
		}
	}

	/// <summary>The controls of a bar are its menu's items: each item's Tag holds its control.</summary>
	public class CommandBarControls
	{
		private ToolStripMenuItem m_menu;

		internal CommandBarControls(ToolStripMenuItem menu)
		{
			m_menu = menu;
		}

		/// <summary>The control with this caption; throws when there is none, as Office does.</summary>
		public CommandBarControl this[object Index]
		{
			get
			{
				foreach (ToolStripItem item in m_menu.DropDownItems)
				{
					if (item.Text == (string)Index)
						return (CommandBarControl)item.Tag;
				}
				throw new ArgumentException("No control " + Index);
			}
		}

		public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
		{
			CommandBarButton button = new CommandBarButton(m_menu);
			m_menu.DropDownItems.Add(button.Item);
			return button;
		}
	}

	public class CommandBarControl
	{
		internal readonly ToolStripMenuItem Item = new ToolStripMenuItem();
		private ToolStripMenuItem m_menu;

		internal CommandBarControl(ToolStripMenuItem menu)
		{
			m_menu = menu;
			Item.Tag = this;
		}

		public string Caption
		{
			get { return Item.Text; }
			set { Item.Text = value; }
		}

		public void Delete(object Temporary)
		{
			m_menu.DropDownItems.Remove(Item);
		}
	}

	public class CommandBarButton : CommandBarControl
	{
		public event _CommandBarButtonEvents_ClickEventHandler Click;

		internal CommandBarButton(ToolStripMenuItem menu) : base(menu)
		{
			Item.Click += new EventHandler(Item_Click);
		}

		private void Item_Click(object sender, EventArgs e)
		{
			bool cancelDefault = false;
			if (Click != null)
				Click(this, ref cancelDefault);
		}
	}
}
