using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Pelravik.Windows.Forms
{
	public class VirtualControl : IVirtualHosterControl
	{
		#region ------------------------- Protected Member Fields
		/// <summary>
		/// Changed only through HostOwner, which keeps the old and new owners' child lists in step.
		/// </summary>
		protected IVirtualHoster m_Owner;

		protected List<IVirtualHosterControl> m_Controls = new List<IVirtualHosterControl>();

		protected Rectangle m_AreaRect = new Rectangle();
		protected bool m_Visible = true;
		protected bool m_Enabled = true;
		/// <summary>
		/// Defaults to true and is never read by this class.
		/// </summary>
		protected bool m_CancelSelect = true;
		protected bool m_MouseOver = false;

		protected object m_Object;

		protected bool m_MouseCaptured = false;
		#endregion
		#region ------------------------- Properties

		/// <summary>
		/// Getter/Setter for the virtual parent of this virtual control
		/// </summary>
		public IVirtualHoster HostOwner
		{
			set
			{
				// Skipping an equal owner avoids a second Register, which throws on a duplicate
				// child.
				if (value != m_Owner)
				{
					// unregister from previous virtual owner
					if (m_Owner != null)
					{
						// The old owner repaints the area this control leaves.
						VirtualInvalidate();
						m_Owner.Unregister( this );
					}

					m_Owner = value;

					// register to new virtual owner
					if (m_Owner != null)
					{
						m_Owner.Register( this );
					}

					// Asks the new owner to repaint this area.
					VirtualInvalidate();
				}
			}
			get
			{
				return m_Owner;
			}
		}
		/// <summary>
		/// Returns the absolute offset of this virtual control
		/// </summary>
		public virtual Point AbsoluteOffset
		{
			get
			{
				if (m_Owner != null)
					return m_Owner.AbsoluteRect.Location;

				return new Point(0, 0 );
			}
		}

		/// <summary>
		/// Returns the absolute location and size of this control
		/// </summary>
		public virtual Rectangle AbsoluteRect
		{
			get
			{
				if (m_Owner != null)
				{
					// Rectangle is a struct, so offsetting the copy leaves m_AreaRect unchanged.
					// With area (5,5) inside an owner at (10,20), the result is at (15,25).
					Rectangle r = m_AreaRect;
					r.Offset( AbsoluteOffset );
					return r;
				}
				return m_AreaRect;
			}
		}

		/// <summary>
		/// Gets/sets the width of the control
		/// </summary>
		public virtual int AreaWidth
		{
			set
			{
				if (value != m_AreaRect.Width)
				{
					// The old area is repainted as well as the new one.
					VirtualInvalidate();
					m_AreaRect.Width = value;
					VirtualInvalidate();
				}
			}
			get
			{
				return m_AreaRect.Width;
			}
		}
		/// <summary>
		/// Gets/sets the height of the control
		/// </summary>
		public virtual int AreaHeight
		{
			set
			{
				if (value != m_AreaRect.Height)
				{
					VirtualInvalidate();
					m_AreaRect.Height = value;
					VirtualInvalidate();
				}
			}
			get
			{
				return m_AreaRect.Height;
			}
		}

		/// <summary>
		/// Gets/sets the current area of the control
		/// </summary>
		public virtual Rectangle AreaRect
		{
			set
			{
				// Rectangle equality compares location and size, so only a real move or resize
				// triggers a repaint, of the old area and then of the new one.
				if (value != m_AreaRect)
					VirtualInvalidate();
				SetParameter<Rectangle>( ref m_AreaRect, value );
			}
			get
			{
				return m_AreaRect;
			}
		}

		/// <summary>
		/// Gets/sets the current visibility of the control
		/// </summary>
		public virtual bool Visible
		{
			set
			{
				SetParameter<bool>( ref m_Visible, value );
			}
			get
			{
				return m_Visible;
			}
		}
		/// <summary>
		/// Gets/sets the enabled status of the control
		/// </summary>
		public virtual bool Enabled
		{
			set
			{
				SetParameter<bool>( ref m_Enabled, value );
			}
			get
			{
				return m_Enabled;
			}
		}
		/// <summary>
		/// Returns wether mouse is over this control
		/// </summary>
		public virtual bool MouseOver
		{
			set
			{
				SetParameter<bool>( ref m_MouseOver, value );
			}
			get
			{
				return m_MouseOver;
			}
		}

		/// <summary>
		/// Gets/sets cancelselection on mouse buttondown, used by MouseManager
		/// </summary>
		public virtual bool CancelSelect
		{
			set
			{
				m_CancelSelect = value;
			}
			get
			{
				return m_CancelSelect;
			}
		}


		public virtual object Object
		{
			set
			{
				m_Object = value;
			}
			get
			{
				return m_Object;
			}
		}
		#endregion

		#region ------------------------- Events / Delegates

		public event EventHandler VirtualClick;

		public event EventHandler VirtualDoubleClick;


		public event MouseEventHandler VirtualMouseDown;

		public event MouseEventHandler VirtualMouseUp;
		#endregion

		/// <summary>
		/// UTC date and time of the last release, so a later release never gives a negative gap,
		/// whatever the day or the local clock.
		/// </summary>
		DateTime LastClickTime = DateTime.MinValue;
		/// <summary>
		/// Read once per instance, so later system setting changes are not seen.
		/// </summary>
		TimeSpan DoubleClickTime = TimeSpan.FromMilliseconds( SystemInformation.DoubleClickTime );

		#region ------------------------- Protected Methods
		/// <summary>
		/// Set the specified member to a new value, invalidating the virtual control if necessary
		/// </summary>
		/// <typeparam name="T">Type of member</typeparam>
		/// <param name="_param">Left side member</param>
		/// <param name="value">Value</param>
		protected virtual void SetParameter<T>( ref T _param, T value )
		{
			// Uses Equals, not ==, since T is unconstrained; a null reference in _param would
			// throw here.
			if (!_param.Equals( value ))
			{
				_param = value;
				VirtualInvalidate();
			}
		}
		#endregion


		#region ------------------------- Public Methods
		protected VirtualControl()
		{
		}


		/// <summary>
		/// Virtual method for adding a child control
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
		/// Virtual method for removing a child control
		/// </summary>
		public virtual void Unregister( IVirtualHosterControl _control )
		{
			m_Controls.Remove( _control );
		}



		/// <summary>
		/// Initiates a virtual click event if a handler has been attached
		/// </summary>
		public virtual void VirtualOnClick( EventArgs e )
		{
			if (VirtualClick != null)
			{
				VirtualClick( this, EventArgs.Empty );
			}
		}

		/// <summary>
		/// Initiates a virtual double click event if a handler has been attached
		/// </summary>
		public virtual void VirtualOnDoubleClick( EventArgs e )
		{
			if (VirtualDoubleClick != null)
			{
				VirtualDoubleClick( this, EventArgs.Empty );
			}

		}

		/// <summary>
		/// Initiates a virtual mousedown event if a handler has been attached
		/// </summary>
		public virtual void VirtualOnMouseDown( MouseEventArgs e )
		{
			// Marks the press so the matching release raises a click; VirtualMouseReleased clears
			// it when the release lands elsewhere.
			m_MouseCaptured = true;
			if (VirtualMouseDown != null)
			{
				VirtualMouseDown( this, e );
			}
		}

		/// <summary>
		/// Initiates a virtual mouseup event if a handler has been attached
		/// </summary>
		public virtual void VirtualOnMouseUp( MouseEventArgs e )
		{
			DateTime time = DateTime.UtcNow;
			// Any two releases within the system double-click time count, even if there was no
			// press on this control in between. With a 500 ms setting, releases at 10.0 s and 10.4
			// s make the second a double click.
			bool doubleclick = time.Subtract(LastClickTime) <= DoubleClickTime;

			// Each release restarts the timer, so a third quick release is another double click.
			LastClickTime = time;
			if( doubleclick )
			{
				VirtualOnDoubleClick( EventArgs.Empty );
			}

			if (VirtualMouseUp != null)
			{
				VirtualMouseUp( this, e );
			}

			// A click needs both a press and a release here, and is suppressed when the release
			// was a double click. The mouse-up handlers still run before it.
			if (m_MouseCaptured)
			{
				m_MouseCaptured = false;
				if( !doubleclick && VirtualClick != null)
				{
					VirtualClick( this, EventArgs.Empty );
				}
			}
		}

		/// <summary>
		/// Virtual method for handling mouse movements 
		/// </summary>
		public virtual void VirtualOnMouseMove( MouseEventArgs e )
		{
		}


		/// <summary>
		/// Virtual method for handling when mouse cursor enters control
		/// </summary>
		public virtual void VirtualOnMouseEnter( EventArgs e )
		{
			// Set directly rather than through SetParameter, so entering or leaving does not
			// repaint.
			m_MouseOver = true;
		}

		/// <summary>
		/// Virtual method for handling when mouse cursor leaves control
		/// </summary>
		public virtual void VirtualOnMouseLeave( EventArgs e )
		{
			m_MouseOver = false;
		}


		/// <summary>
		/// Virtual method for handling releasing mouse buttons
		/// </summary>
		public virtual void VirtualMouseReleased()
		{
			m_MouseCaptured = false;
		}


		/// <summary>
		/// Check if a point is within the control area
		/// </summary>
		/// <param name="pt">Point to check</param>
		public virtual bool PointInArea( Point pt )
		{
			return m_AreaRect.Contains( pt );
		}



		/// <summary>
		/// Draw the virtual control and all child controls assigned
		/// </summary>
		/// <param name="pe">Parameter class for drawing the virtual control</param>
		public virtual void VirtualDraw( VirtualControlDrawParams pe )
		{
			// The clip is saved and put back so that siblings drawn later see the caller's state.
			// Children draw at their AbsoluteRect, which is in host coordinates already.
			Region clip = pe.Graphics.Clip;
			pe.Graphics.SetClip( AbsoluteRect );

			foreach (IVirtualHosterControl control in m_Controls)
			{
				control.VirtualDraw( pe );
			}

			// restore the clip; the Graphics keeps a copy, so the saved region is released
			pe.Graphics.Clip = clip;
			clip.Dispose();
		}


		/// <summary>
		/// Virtual method for  handling regional invalidating of this control
		/// </summary>
		public virtual void VirtualInvalidate()
		{
			if (m_Owner != null)
			{
				m_Owner.VirtualInvalidate( this );
			}
		}

		/// <summary>
		/// Virtual method for handling regional invalidating of virtual children
		/// </summary>
		public virtual void VirtualInvalidate( IVirtualHosterControl _control )
		{
			// The child's AreaRect is relative to this control, so the next overload moves it into
			// the owner's space.
			VirtualInvalidate( _control.AreaRect );
		}

		/// <summary>
		/// Virtual method for regional invalidating
		/// </summary>
		/// <param name="relative_rectangle">Region to invalidate with coordinates relative to this control</param>
		public virtual void VirtualInvalidate( Rectangle relative_rectangle )
		{
			if (m_Owner != null)
			{
				// Shifts by only one level; each owner up the chain adds its own offset until the
				// host is reached.
				relative_rectangle.Offset( AreaRect.Location );
				m_Owner.VirtualInvalidate( relative_rectangle );
			}
		}
		#endregion
	}
}
