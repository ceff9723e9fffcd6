using SOLRELIO.Common;
using System.Windows.Controls;
using SOLRELIO.Device;
using System;
using SOLRELIO.UI;
using System.Collections;
namespace SOLRELIO.Controls
{
   /// <summary>
   /// Items control that opens device widgets by name and disposes them when it is disposed.
   /// </summary>
   public class WidgetPlaceHolderControl : ItemsControl,IWidgetLauncher, IDisposable
   {
       public IClientDevice Device
       {
           get;
           set;
       }
 
       public WidgetPlaceHolderControl()
       {
       }

       #region IWidgetLauncher Methods

       /// <summary>
       /// Launches the widget with the given name.
       /// Assumes that a widget with the given name is loaded on device and creates and displays the widget on UI.
       /// </summary>
       /// <param name="widgetName">The Name of the widget to Open.</param>
       public void Launch( string widgetName )
       {
           // use the widget name to get the definition from device and create a widget control and add it to the view
           if ( this.Device != null )
           {
               // An unknown widget name leaves the view unchanged.
               WidgetDefinition widgetDefinition = this.Device.UIConfiguration.GetWidgetDefinition( widgetName ) as WidgetDefinition;
               if ( widgetDefinition == null )
               {
                   return;
               }

               // Nothing is added when the factory returns null.
               IWidget widget = this.Device.ControlFactory.CreateWidget( this.Device, widgetDefinition );

               if ( widget != null )
               {
                   this.Items.Add( widget );
               }
           }
       }

       public void Remove( string widgetName )
       {

       }

       /// <summary>
       /// Removes all the child widgets from the widget.
       /// </summary>
       public void RemoveAll()
       {
           if ( this.Items != null )
           {
               this.Items.Clear();
           }

       }
       #endregion
       #region IDisposable
 
       public void Dispose()
       {
           Dispose( true );
           GC.SuppressFinalize( this );
       }
 
       private void Dispose( bool disposable )
       {
           if ( disposable == true )
           {
               if ( this.Items != null )
               {
                   // Walks the source collection so that each IWidget is disposed before the items
                   // are cleared.
                   IEnumerator itemsEnumeration = this.Items.SourceCollection.GetEnumerator();

                   while ( itemsEnumeration.MoveNext() )
                   {
                       IWidget widgetControl = itemsEnumeration.Current as IWidget;
                       if ( widgetControl != null )
                       {
                           widgetControl.Dispose();
                           widgetControl = null;
                       }
                   }

                   this.Items.Clear();
               }
           }
       }

       #endregion
   }
}
