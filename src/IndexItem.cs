using System;
using System.Xml;

using Outlook = Microsoft.Office.Interop.Outlook;

namespace GdsAttachments
{
	/// <summary>
	/// One indexed mail with the names of its attachments
	/// </summary>
	public class IndexItem
	{
		/// <summary>Constructor from a mail</summary>
		/// <param name="mail">The mail to index</param>
		/// <param name="atts">The names of the attachments of the mail</param>
		public IndexItem( Outlook.MailItem mail, string[] atts )
		{
			// The EntryID is the key under which IndexFolder stores this item.
			m_id   = mail.EntryID;
			// The date is kept as text in the current culture's format and is never parsed back.
			m_date = mail.SentOn.ToString();
			// The names are copied, so later changes to the caller's array do not affect this
			// item.
			m_att  = new string[atts.Length];

			for( int i = 0 ; i < atts.Length ; i++ )
			{
				m_att[i] = atts[i];
			}
		}

		/// <summary>Constructor from a node of the XML index file</summary>
		/// <param name="node">The node to read</param>
		public IndexItem( XmlElement node )
		{
			m_date = node.Attributes["Date"].Value;
			m_id   = node.Attributes["ID"].Value;

			// nItems drives the read. It relies on the children being exactly the attachment
			// elements that WriteXml writes, in order. Fewer children makes this throw.
			int nItems = Convert.ToInt32( node.Attributes["nItems"].Value );
			m_att = new string[nItems];

			for( int i = 0 ; i < nItems ; i++ )
			{
				m_att[i] = node.ChildNodes[i].Attributes["Name"].Value;
			}
		}

		/// <summary>The date the mail was sent</summary>
		public string Date
		{
			get { return m_date; }
		}

		/// <summary>Tell if the mail has been seen during the last scan</summary>
		public bool Visited
		{
			get { return m_found; }
			// Visited is not written to XML, so items loaded from file start unvisited.
			set { m_found = value; }
		}

		/// <summary>The mail ID</summary>
		public string ID
		{
			get { return m_id; }
		}

		/// <summary>The names of the attachments</summary>
		public string[] Attachments
		{
			get { return m_att; }
		}

		/// <summary>Write this item to the XML index file</summary>
		/// <param name="xmlWriter">The writer to use</param>
		public void WriteXml( XmlWriter xmlWriter )
		{
			xmlWriter.WriteStartElement( RootElement );
			xmlWriter.WriteAttributeString( "Date", m_date );
			xmlWriter.WriteAttributeString( "ID", m_id );
			// The count is written before the children so the reader can size its array.
			xmlWriter.WriteAttributeString( "nItems", m_att.Length.ToString() );

			foreach( string name in m_att )
			{
				xmlWriter.WriteStartElement( AttachElement );
				xmlWriter.WriteAttributeString( "Name", name );
				xmlWriter.WriteEndElement();
			}

			xmlWriter.WriteEndElement();
		}

		/// <summary>The element for an item</summary>
		private const string RootElement = "IndexItem";
		/// <summary>The element for an attachment</summary>
		private const string AttachElement = "Attachement";

		/// <summary>The mail ID</summary>
		private string m_id;
		/// <summary>The names of the attachments</summary>
		private string[] m_att;
		/// <summary>The date the mail was sent</summary>
		private string m_date;
		/// <summary>Visited flag</summary>
		private bool m_found = false;
	}
}
