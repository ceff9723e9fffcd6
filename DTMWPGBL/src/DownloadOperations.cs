/*
 * Implements six select-all and select-none operations for download groups, paired over three
 * screens whose item lists together cover Group1_download through Group24_download without
 * overlap. Each Execute follows the same path: it checks the widget controller, calls Deactivate
 * on it, looks up each named item with GetItem, casts it to SOLRELIO.Controls.DataItem and writes
 * true or false into it. No state is kept between calls; the only shared inputs are the widget
 * controller and logger passed to the OperationBase constructor. Every Execute returns true, even
 * when the controller is missing or items cannot be found, so a caller cannot tell a partial
 * update from the return value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.DTM;
using SOLRELIO.Core;
using SOLRELIO.UI;
using SOLRELIO.Util;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.Data;

//-----------------------------------------------------------------------------
// Operations to select or deselect groups for download
//-----------------------------------------------------------------------------
namespace DTMWPGBL
{
    //<summary>
    //  Choose All for downloads - 1st screen
    //</summary>
    public class DownloadAllOperatiOne : OperationBase
    {
        //#region Definition of the constructor.

            //<summary>
            // Constructor <summary>
          public DownloadAllOperatiOne(OperationDefinition operationalDefinition, IWidgetController widgetController, ILogger logger)
              :base(operationalDefinition, widgetController, logger)
          {
              // empty 
          }
        //#endregion
        // <summary> 
        // Execute implementation.
        // Sets all download groups of this screen to selected.
        // </sumamry>
       public override bool Execute()
       {
           // A null controller is logged and treated as success, so nothing is changed and the
           // caller still receives true.
           if (_WidgetController == null)
           {
               _Log.Error("DownloadScreen1Mediator :: OnWidgetActivate : OnWidgetActivate is Null.", LogType.Error);
               return true;
           }
           // Deactivate is called once, before any value is written, so it always comes before
           // every SetValue call in the loop.
           _WidgetController.Deactivate();
          // The first screen owns only two groups. Adding a group to this screen means adding its
          // item name here and in the matching list of DownloadNoneOperationOne, so that All and
          // None act on the same items.
          string[] dataItems = new string[] { "Group1_download", "Group2_download" };
           foreach(string i in dataItems)
           {
               // The as cast gives null both when GetItem finds no item and when the item found is
               // not a DataItem, and both cases take the same logged skip.
               SOLRELIO.Controls.DataItem cntrl = _WidgetController.GetItem(i) as SOLRELIO.Controls.DataItem;
               if (cntrl == null)
               {
                   _Log.Error(String.Format("DownloadAllOperatiOne : Failed to get DataItem {0}. DataItem is Null", i), LogType.Error);
                   // A missing item does not stop the loop, so the remaining names are still set;
                   // for example, if Group2_download is absent, Group1_download is still changed.
                   continue;
               }
               // true marks the group as chosen for download; the None operations write false to
               // the same names.
               cntrl.SetValue(true);
           }
           // Returned unconditionally, even if every lookup failed.
           return true; 
       }
    }
    //  Choose None for downloads
    public class DownloadNoneOperationOne : OperationBase
    {
        //#region Definition of the constructor.

        //<summary>
        // Constructor <summary>
        public DownloadNoneOperationOne(OperationDefinition operationalDefinition, IWidgetController widgetController, ILogger logger)
            : base(operationalDefinition, widgetController, logger)
        {
            // empty 
        }
        //#endregion
        // <summary> 
        // Execute implementation.
        // Sets all download groups of this screen to not selected.
        // </sumamry>
        public override bool Execute()
        {
            // Same guard as the select-all variant: it logs and returns true without touching any
            // item.
            if (_WidgetController == null)
            {
                _Log.Error("DownloadNoneOperationOne :: OnWidgetActivate : OnWidgetActivate is Null.", LogType.Error);
                return true;
            }
            _WidgetController.Deactivate();
            // Must list the same names as DownloadAllOperatiOne, so that select-none exactly
            // undoes select-all on the first screen.
            string[] dataItems = new string[] { "Group1_download", "Group2_download"};
            foreach(string i in dataItems)
            {
                SOLRELIO.Controls.DataItem cntrl = _WidgetController.GetItem(i) as SOLRELIO.Controls.DataItem;
                if (cntrl == null)
                {
                    _Log.Error(String.Format("DownloadNoneOperationOne : Failed to get DataItem {0}. DataItem is Null", i), LogType.Error);
                    continue;
                }
                // false clears the selection; items that are already false are written again
                // without any check.
                cntrl.SetValue(false);
            }
            return true;
        }
    }
    //  Choose All for downloads
    public class DownloadAllOperationTwo : OperationBase
    {
        //#region Definition of the constructor.

        //<summary>
        // Constructor <summary>
        public DownloadAllOperationTwo(OperationDefinition operationalDefinition, IWidgetController widgetController, ILogger logger)
            : base(operationalDefinition, widgetController, logger)
        {
            // empty 
        }
        //#endregion
        // <summary> 
        // Execute implementation.
        // Sets all download groups of this screen to selected.
        // </sumamry>
        public override bool Execute()
        {
            if (_WidgetController == null)
            {
                _Log.Error("DownloadAllOperationTwo :: OnWidgetActivate : OnWidgetActivate is Null.", LogType.Error);
                return true;
            }
            _WidgetController.Deactivate();
          // The second screen covers thirteen groups, Group3_download through Group15_download,
          // and its list continues where the first screen's list ends.
          string[] dataItems = new string[] { "Group3_download", "Group4_download", "Group5_download", "Group6_download", "Group7_download", "Group8_download", "Group9_download", "Group10_download", "Group11_download", "Group12_download", "Group13_download", "Group14_download", "Group15_download" };
           foreach(string i in dataItems)
           {
               SOLRELIO.Controls.DataItem cntrl = _WidgetController.GetItem(i) as SOLRELIO.Controls.DataItem;
               if (cntrl == null)
               {
                   _Log.Error(String.Format("DownloadAllOperationTwo : Failed to get DataItem {0}. DataItem is Null", i), LogType.Error);
                   continue;
               }
               // Each item is set independently, so a failed lookup partway through leaves earlier
               // items set and still processes the later ones.
               cntrl.SetValue(true);
           }
           return true;       
        }
    }
    //  Choose None for downloads
    public class DownloadNoneOperationTwo : OperationBase
    {
        //#region Definition of the constructor.

        //<summary>
        // Constructor <summary>
        public DownloadNoneOperationTwo(OperationDefinition operationalDefinition, IWidgetController widgetController, ILogger logger)
            : base(operationalDefinition, widgetController, logger)
        {
            // empty 
        }
        //#endregion
        // <summary> 
        // Execute implementation.
        // Sets all download groups of this screen to not selected.
        // </sumamry>
        public override bool Execute()
        {
            if (_WidgetController == null)
            {
                _Log.Error("DownloadNoneOperationTwo :: OnWidgetActivate : OnWidgetActivate is Null.", LogType.Error);
                return true;
            }
            _WidgetController.Deactivate();
            // Identical to the list in DownloadAllOperationTwo; changing one list without the
            // other makes select-none miss groups or clear extra ones compared with select-all.
            string[] dataItems = new string[] { "Group3_download", "Group4_download", "Group5_download", "Group6_download", "Group7_download", "Group8_download", "Group9_download", "Group10_download", "Group11_download", "Group12_download", "Group13_download", "Group14_download", "Group15_download" };
            foreach(string i in dataItems)
            {
                SOLRELIO.Controls.DataItem cntrl = _WidgetController.GetItem(i) as SOLRELIO.Controls.DataItem;
                if (cntrl == null)
                {
                    _Log.Error(String.Format("DownloadNoneOperationTwo : Failed to get DataItem {0}. DataItem is Null", i), LogType.Error);
                    continue;
                }
                cntrl.SetValue(false);
            }
            return true;
        }

    }
    //  Choose All for downloads - 3rd screen
    public class DownloadAllOperationThree : OperationBase
    {
        //#region Definition of the constructor.

        //<summary>
        // Constructor <summary>
        public DownloadAllOperationThree(OperationDefinition operationalDefinition, IWidgetController widgetController, ILogger logger)
            : base(operationalDefinition, widgetController, logger)
        {
            // empty 
        }
        //#endregion
        // <summary> 
        // Execute implementation.
        // Sets all download groups of this screen to selected.
        // </sumamry>
        public override bool Execute()
       {
            if (_WidgetController == null)
            {
                _Log.Error("DownloadAllOperationThree :: OnWidgetActivate : OnWidgetActivate is Null.", LogType.Error);
                return true;
            }
            _WidgetController.Deactivate();
          // The third screen holds nine groups, Group16_download through Group24_download, the
          // last range of the three lists.
          string[] dataItems = new string[] {"Group16_download", "Group17_download", "Group18_download", "Group19_download", "Group20_download", "Group21_download", "Group22_download", "Group23_download", "Group24_download" };
          foreach(string i in dataItems)
           {
               SOLRELIO.Controls.DataItem cntrl = _WidgetController.GetItem(i) as SOLRELIO.Controls.DataItem;
               if (cntrl == null)
               {
                   _Log.Error(String.Format("DownloadAllOperationThree : Failed to get DataItem {0}. DataItem is Null", i), LogType.Error);
                   continue;
               }
               cntrl.SetValue(true);
           }
           return true;          
        }
    }
    //  Choose None for downloads
    public class DownloadNoneOperationThree : OperationBase
    {
        //#region Definition of the constructor.

        //<summary>
        // Constructor <summary>
        public DownloadNoneOperationThree(OperationDefinition operationalDefinition, IWidgetController widgetController, ILogger logger)
            : base(operationalDefinition, widgetController, logger)
        {
            // empty 
        }
        //#endregion
        // <summary> 
        // Execute implementation.
        // Sets all download groups of this screen to not selected.
        // </sumamry>
        public override bool Execute()
       {
           if (_WidgetController == null)
           {
               _Log.Error("DownloadNoneOperationTwo :: OnWidgetActivate : OnWidgetActivate is Null.", LogType.Error);
               return true;
           }
           _WidgetController.Deactivate();
          // Kept identical to the list in DownloadAllOperationThree, so select-none clears exactly
          // the groups that select-all sets.
          string[] dataItems = new string[] { "Group16_download", "Group17_download", "Group18_download", "Group19_download", "Group20_download", "Group21_download", "Group22_download", "Group23_download", "Group24_download"};
          foreach(string i in dataItems)
           {
               SOLRELIO.Controls.DataItem cntrl = _WidgetController.GetItem(i) as SOLRELIO.Controls.DataItem;
               if (cntrl == null)
               {
                   _Log.Error(String.Format("DownloadNoneOperationThree : Failed to get DataItem {0}. DataItem is Null", i), LogType.Error);
                   continue;
               }
               // false is written item by item; names that fail the lookup above keep whatever
               // value they had.
               cntrl.SetValue(false);
           }
           // As in the other five operations, true is returned whether or not any item was
           // updated.
           return true;          
        }
    }
}
