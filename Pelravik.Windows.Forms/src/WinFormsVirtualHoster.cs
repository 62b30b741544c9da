using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;


namespace Pelravik.Windows.Forms
{
	/// <summary>
	/// Root of the tree: the real control that receives window mouse and paint messages and passes
	/// them to registered virtual children. Child rectangles are in client coordinates.
	/// </summary>
	public class WinFormsVirtualHoster : Control, IVirtualHoster
	{

		#region ------------------------- Protected Member Fields
		// list of hosted children
		protected List<IVirtualHosterControl> m_Controls = new List<IVirtualHosterControl>();
		#endregion
		#region ------------------------- Properties


		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public IVirtualHoster HostOwner
		{
			// The root has no virtual owner, so assignment is ignored.
			set
			{
				// can't set virtual owner of top virtual control
			}

			get
			{
				return null; // always null owner for top virtual control
			}
		}

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public Rectangle AreaRect
		{
			get { return ClientRectangle; }
			set { } // intentional no-op
		}
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public Rectangle AbsoluteRect
		{
			get { return ClientRectangle; }
		}
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public Point AbsoluteOffset
		{
			get { return new Point( 0, 0 ); }
		}

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public int AreaWidth
		{
			set
			{
				Width = value;
			}
			get
			{
				return Width;
			}
		}
		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public int AreaHeight
		{
			set
			{
				Height = value;
			}
			get
			{
				return Height;
			}
		}

		bool IVirtualObject.Visible
		{
			set
			{
				Visible = value;
			}
			get
			{
				return Visible;
			}
		}
		bool IVirtualObject.Enabled
		{
			set
			{
				Enabled = value;
			}
			get
			{
				return Enabled;
			}
		}

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public bool MouseOver
		{
			// Always false, because the host does not track hover itself.
			get { return false; }
		}

		[Browsable( false )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		public object Object
		{
			set { } // intentional no-op
			get { return null; } // always return null
		}
		#endregion

		#region ------------------------- Public Methods
		public WinFormsVirtualHoster()
		{
		}




		/// <summary>
		/// add virtual child
		/// </summary>
		public virtual void Register( IVirtualHosterControl _control )
		{
			if (m_Controls.Contains( _control ))
			{
				throw new ArgumentException( "Hoster already contains this virtual control as child" );
			}

			m_Controls.Add( _control );
		}

		/// <summary>
		/// Remove a child control
		/// </summary>
		public virtual void Unregister( IVirtualHosterControl _control )
		{
			m_Controls.Remove( _control );
		}


		/// <summary>
		/// Invalidate the parent area
		/// </summary>
		public virtual void VirtualInvalidate()
		{
			Invalidate(); // windows invalidate
		}

		/// <summary>
		/// Invalidate the existing area of a child control
		/// </summary>
		public virtual void VirtualInvalidate( IVirtualHosterControl _control )
		{
			// The child's area is already in client coordinates because the root offset is zero.
			Invalidate( _control.AreaRect ); // windows invalidate
		}

		/// <summary>
		/// Invalidate a specific area relative to the parent coordinates
		/// </summary>
		public virtual void VirtualInvalidate( Rectangle relative_rectangle )
		{
			Invalidate( relative_rectangle ); // windows invalidate
		}
		#endregion

		#region ------------------------- Protected Methods
		/// <summary>
		/// Pass on the mouse events to virtual children
		/// </summary>
		protected override void OnMouseDown( MouseEventArgs e )
		{
			// let virtual control with mouse point do click event and give up capture
				foreach (IVirtualHosterControl control in m_Controls)
				{
					if (control.Visible && control.Enabled)
					{
						if (control.AreaRect.Contains( e.Location ))
						{
							control.VirtualOnMouseDown( e );
							break;
						}
					}
				}

			base.OnMouseDown( e );
		}


		/// <summary>
		/// Pass on the mouse events to virtual children
		/// </summary>
		protected override void OnMouseUp( MouseEventArgs e )
		{
			// As with presses, the first child hit gets the release. Every other visible, enabled
			// child has its capture cleared, so no click fires after a press-and-drag out.
			bool hit = false;

				foreach (IVirtualHosterControl control in m_Controls)
				{
					if (control.Visible && control.Enabled)
					{
						if (!hit)
						{
							if (control.AreaRect.Contains( e.Location ))
							{
								hit = true;
								control.VirtualOnMouseUp( e );
								continue;
							}
						}

						// Hidden or disabled children are skipped, so one pressed and then
						// disabled keeps its capture flag.
						control.VirtualMouseReleased();
					}
				}

			base.OnMouseUp( e );
		}


		/// <summary>
		/// Pass on the mouse events to virtual children
		/// </summary>
		protected override void OnMouseMove( MouseEventArgs e )
		{
				// Only the host's own children get enter and leave. Nested children rely on their
				// parent to pass these on.
				foreach (IVirtualHosterControl control in m_Controls)
				{
					if (control.Visible && control.Enabled)
					{
						if (control.AreaRect.Contains( e.Location ))
						{
							if (!control.MouseOver)
							{
								control.VirtualOnMouseEnter( EventArgs.Empty );
							}
						}
						else
						{
							if (control.MouseOver)
							{
								control.VirtualOnMouseLeave( EventArgs.Empty );
							}
						}
					}
				}

			base.OnMouseMove( e );
		}

		protected override void OnMouseLeave( EventArgs e )
		{
				// Clears hover on all visible, enabled children when the pointer exits, because no
				// further move arrives to do it.
				foreach (IVirtualHosterControl control in m_Controls)
				{
					if (control.Visible && control.Enabled)
					{
						if (control.MouseOver)
						{
							control.VirtualOnMouseLeave( EventArgs.Empty );
						}
					}
				}

			base.OnMouseLeave( e );
		}



		/// <summary>
		/// Paint all the virtual children visible
		/// </summary>
		protected override void OnPaint( PaintEventArgs e )
		{
			VirtualControlDrawParams pe = new VirtualControlDrawParams( e.Graphics );

				// Registration order is paint order, so later children draw over earlier ones.
				// Hidden children are skipped, but disabled ones are still drawn.
				foreach (IVirtualHosterControl control in m_Controls)
				{
					if (control.Visible)
					{
						control.VirtualDraw( pe );
					}
				}

			base.OnPaint( e );
		}

		#endregion
	}
}
