using System;
using SOLRELIO;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Data;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.DTM;
using SOLRELIO.Util;
using SOLRELIO.Core;


//<summary>
//Defines the mechanism that is required to
//allow a DTM that is installed in Plant
//Resource Manager (PRM) to generate a report.
//</summary>
namespace DTMWPGBL
{
    /// <summary>
    /// Report item that builds the same address as the on-screen mediator, but as text for a
    /// printed report. Here the type code is parsed as a ushort.
    /// </summary>
    public class MacAddressPrintItem : PrintItem
    {
        //#region Definition of the constructor

        //<summary>
        // Constructor
        // </summary>
        // <param name="name">PrintItem name.</param>
        // <param name="dtm">Device DTM.</param>
        // <param name="logger">Log object.</param>
      
        public MacAddressPrintItem(string name, DeviceDTMBase dtm, ILogger logger) : base(name, dtm, logger) { }
        //#endregion

        // <summary>
        // Call this method to invoke the reading of the data from the device for Print Item. Performs the following actions:        
        // 1. This method is implementation of Read method.
        //2. This method is triggered when report PDF file is generated.
        //3. It reads values "DevTypeCodeExp" and  "device_id" using Async read call.
        //4. DevTypeCodeExp, device_id is read and  value is converted to byte One Byte at a time
        //that is  DeviceType  is converted to 2 bytes. DeviceID is converted to 3 bytes..
        //5. These converted values are concatenated to form static expanded serial number.
        //6. Calculated MAC address is the static expanded serial number of device.
        //7. Calculated MAC address is displayed as part of Generated Report <summary>
        //
        //  <param name="callback">Delegate that is invoked when the data is returned asynchronously from the device.</param>
        public override void Read(PrintItemReadDelegate callback)
        {
            //<summary>
            //Local Variables      
            //hex = to store hexadecimal value
            //buffer_in = the byte currently being converted
            //remainder = stores remainder
            //quotient = stores quotient
            //deviceTypeCode = integer value set it to 0
            //deviceId =integer value set it to 0
            //</summary>
            int quotient;
            int buffer_in = 0;
            int remainder = 0;
            // Same fixed prefix as the mediator. Both classes must keep this prefix and the group
            // order the same, or the screen and the report will show different addresses.
            string macAddress= "00-1B-1E-";  
            string hex = string.Empty; 
            string concate = string.Empty; 
            // Parsing into a ushort means a type code outside 0 to 65535 fails TryParse and is
            // rejected. The mediator instead masks such a value down to 16 bits.
            ushort deviceTypeCode = 0;            
            int deviceId = 0;            
          
            //Itemization for async read
            ItemCollection itemCollection = new ItemCollection();
            itemCollection.Add(new Item("DevTypeCodeExp"));
            itemCollection.Add(new Item("device_id"));
           
            //<summary>
            // Perform async read of expanded device type code  and 
            // device identifier for unique id.
            //<summary> 
            OperationContext ctxt = new OperationContext();
            ctxt.OperationMode = OperationMode.DeviceInitiated;
            ctxt.Priority = Priorities.CONTROL;
            // Asynchronous read. The report sees a result only when the callback invokes the
            // callback delegate.
            _Dtm.ReadAsync( ctxt, itemCollection, delegate(ReadResponse readResponse)
            {
                // If _Dtm is null, the method returns without ever invoking callback.
                if (_Dtm == null)
                    return;

                if ((readResponse == null) || (readResponse.ResultCollection == null))
                {
                    _Log.Error("MacAddressPrintItem :: Read :  readResponse or readResponse.ResultCollection is Null", LogType.Error);
                    if (readResponse != null)
                        _Status = readResponse.Status;
                    callback.Invoke(_Status);
                    return;
                }

                // Contains is checked before the indexer here, so a missing item is logged instead
                // of being looked up.
                if (!readResponse.ResultCollection.Contains("DevTypeCodeExp") || (readResponse.ResultCollection["DevTypeCodeExp"].Value == null))
                {
                    _Log.Error("MacAddressPrintItem :: Read : DevTypeCodeExp value is Null", LogType.Error);
                    _Status = readResponse.Status;
                    callback.Invoke(readResponse.Status);
                    return;
                }
                if (!(ushort.TryParse(readResponse.ResultCollection["DevTypeCodeExp"].Value.ToString(), out deviceTypeCode))) {
                    _Log.Error("MacAddressPrintItem :: Read : TryParse for DevTypeCodeExp value is Null", LogType.Error);
                    _Status = readResponse.Status;
                    callback.Invoke(readResponse.Status);
                    return;
                }
                            //#start 1-byte Or 2-nd Device ID  Conversion 
                    //<summary>
                    //Work With First byte in DevTypeCodeExp
                    //The address is formatted as groups of 2 hex digits
                    //IN:  DevTypeCodeExp: Device Type Code Expanded, 2 bytes of data to be converted
                    //Step 1: To get the first hex byte from DevTypeCodeExp = (DevTypeCodeExp & 0xff00) >> 8
                    //Step 2: convert the byte into two hex digits</summary>
         
                    //<summary> Take this byte to form static expended serial number typically termed as MAC id
                    // Enhanced physical address format is ( 2 bytes-- first is device type code expanded
                    //device_id[1], device_id[2], device_id[3])
                    //<summary>
                    buffer_in = (deviceTypeCode & 0xff00) >> 8;
                   
                    //<summary> Calculate quotient as buffer_in / 0x10 corresponds to quotient</summary>
                    quotient = buffer_in / 16;
                   
                    //<summary> Convert quotient to hexadecimal </summary>
                    hex = quotient.ToString("X");
                   
                    //<summary> Concatenate mac_address (string mac address) with hex </summary>
                    concate = string.Format("{0}{1}", macAddress, hex);
                   
                    //<summary> Calculate remainder as hex % corresponds to remainder</summary>
                    remainder = buffer_in % 16;
                    
                    //<summary> Convert remainder to hexadecimal </summary>
                    hex = remainder.ToString("X");
                   
                    //<summary> Concatenate mac_address (string mac address) with hex </summary>
                    concate = string.Format("{0}{1}", concate, hex);
                    
                    //<summary> Concatenate mac_address (string mac address) with '-' </summary>
                    concate = string.Format("{0}{1}", concate, "-");
                    
                    //#end Work With First byte in DevTypeCodeExp 

                    //#start Work With Second byte in DevTypeCodeExp 
                    //<summary> Second byte  to form static expended serial number typically termed as MAC id
                    //Enhanced physical address format is ( 2 bytes-- first is device type code expanded
                    //device_id[1], device_id[2], device_id[3])
                    
                    //<summary>
                    //Take only the low byte of device type code expanded to perform conversion
                    //by bit wise &  with 0xff</summary>
                    buffer_in = (deviceTypeCode & 0xff);
                   
                    //<summary> Calculate quotient as buffer_in / 0x10 corresponds to quotient</summary>
                    quotient = buffer_in / 16;

                    //<summary>Convert quotient to hexadecimal  </summary>
                    hex = quotient.ToString("X");

                    //Concatenate mac_address (string mac address) with hex 
                    concate = string.Format("{0}{1}", concate, hex);
                   
                    //<summary> Calculate remainder as hex % corresponds to remainder</summary>
                    remainder = buffer_in % 16;
                    
                    //<summary> Convert remainder to hexadecimal </summary>
                    hex = remainder.ToString("X");
               
                    //Concatenate MAc address (string mac address) with hex 
                    concate = string.Format("{0}{1}", concate, hex);
                    
                    //Concatenate MAc address (string mac address) with '-' after second byte result. 
                    concate = string.Format("{0}{1}", concate, "-");
                    
                    //#end Work With Second byte in DevTypeCodeExp 

                        //#Work on device id  - Third 
                    //<summary> Third byte  to form static expended serial number typically termed as MAC id 
                    // Enhanced physical address format is ( 2 bytes-- first is device type code expanded
                    // device_id[1], device_id[2], device_id[3])
                    // device_id[1] ,  device_id[2]  ,  device_id[3] are  the three bytes of the device id   </summary>

                    if (readResponse.ResultCollection.Contains("device_id") && (readResponse.ResultCollection["device_id"].Value != null))
                    {
                        // The id is parsed once here and reused for all three bytes below.
                        if (!(int.TryParse(readResponse.ResultCollection["device_id"].Value.ToString(), out deviceId)))
                        {
                            _Log.Error("MacAddressPrintItem :: Read : TryParse for device_id value is Null", LogType.Error);
                            _Status = readResponse.Status;
                            callback.Invoke(readResponse.Status);
                            return;
                        }

                        //<summary>
                        //unsigned int    buffer_in = (value[0]  << 16 | value[1]  << 8 | value[2]) & 0xff0000;
                        // Take only the 1st byte of device_id  perform &  and bit wise right
                        // shift by 16 bits </summary> 
                        buffer_in = (deviceId & 0xff0000) >> 16;
                    
                        //<summary> Calculate quotient as buffer_in / 0x10 corresponds to quotient</summary>
                        quotient = buffer_in / 16;
                        
                        //<summary> Convert quotient to hexadecimal </summary>
                        hex = quotient.ToString("X");
                        concate = string.Format("{0}{1}", concate, hex);
                        
                        //<summary> Calculate remainder as hex % corresponds to remainder</summary>
                        remainder = buffer_in % 16;
                   
                        //<summary> Convert remainder to hexadecimal </summary>
                        hex = remainder.ToString("X");
 
                        //<summary> Concatenate mac_address (string mac address) with hex </summary>
                        concate = string.Format("{0}{1}", concate, hex);
                       
                        //<summary> Concatenate mac_address (string mac address) with '-' </summary>
                        concate = string.Format("{0}{1}", concate, "-");
                       
                        //#end Work With first byte in devicde_Id 
                                                
                        //#start Work With second byte in devicde_Id 
                        //<summary>
                        //unsigned int    buffer_in = (value[0]  << 16 | value[1]  << 8  value[2]) & 0x00ff00;
                        //Take only the 2nd byte of device_id  perform &  and bit wise right
                        // shift by 8 bits 
                        //</summary>
                        buffer_in = (deviceId & 0xff00) >> 8;
                       
                        //<summary> Calculate quotient as buffer_in / 0x10 corresponds to quotient</summary>
                        quotient = buffer_in / 16;
                        
                        //<summary> Convert quotient to hexadecimal </summary>
                        hex = quotient.ToString("X");
                       
                        //<summary> Concatenate mac_address (string mac address) with hex </summary>
                        concate = string.Format("{0}{1}", concate, hex);
                        
                        //<summary> Calculate remainder as hex % corresponds to remainder</summary>

                        remainder = buffer_in % 16;
                       
                        //<summary> Convert remainder to hexadecimal </summary>
                        hex = remainder.ToString("X");
                       
                        //<summary> Concatenate mac_address (string mac address) with hex </summary>
                        concate = string.Format("{0}{1}", concate, hex);
                       
                        //<summary> Concatenate mac_address (string mac address) with '-' </summary>
                        concate = string.Format("{0}{1}", concate, "-");
                       
                        //#end Work With second byte in devicde_Id 
                                             
                        //#start Work With Third byte in devicde_Id 
                        //<summary>
                        //unsigned int    buffer_in = (value[0]  << 16 | value[1]  << 8  value[2]) & 0x0000ff
                        //Take only the 3rd byte of device_id  perform &  without shift i.e.,&with oxff
                        //</summary>
                        buffer_in = (deviceId & 0xff);
                        
                        //<summary> Calculate quotient as buffer_in / 0x10 corresponds to quotient</summary>
                        quotient = buffer_in / 16;
                        
                        //<summary> Convert quotient to hexadecimal </summary>
                        hex = quotient.ToString("X");
                       
                        //<summary>
                        //Concatenate mac_address (string mac address)
                        // with hex
                        //</summary>
                        concate = string.Format("{0}{1}", concate, hex);
                        
                        //<summary> Calculate remainder as hex % corresponds to remainder</summary>
                        remainder = buffer_in % 16;
                        
                        //<summary> Convert remainder to hexadecimal </summary>
                        hex = remainder.ToString("X");
                        
                        //<summary>
                        //Concatenate mac_address (string mac address)
                        // with hex for 6-bytes
                        //</summary>
                        concate = string.Format("{0}{1}", concate, hex);
                    
                        //# String  mac_address_bytes  to form static expended serial number typically termed as MAC id for 6 bytes
                        if (concate != null)
                        {
                            // The report value is set only when all six groups have been built.
                            base.SetValue(concate);
                        }
                      
                        // The status is stored before the callback is invoked, so the caller can
                        // read the matching status when it is notified.
                        _Status = readResponse.Status;
                        callback.Invoke(readResponse.Status);
                    }//device id != null
                    else
                    {
                        // When device_id is missing or null, the callback still runs with the read
                        // status, but no value is set.
                        _Status = readResponse.Status;
                        callback.Invoke(readResponse.Status);
                    }
                    return;
             }//readasync
            );//ReadAsync ends
        }
    }//MacAddressPrintItem class ends
}//DTMWPGBL namespace ends
