using System;
using SOLRELIO;
using SOLRELIO.Client;
using SOLRELIO.Common;
using SOLRELIO.Controls;
using SOLRELIO.Core;
using SOLRELIO.UI;
using SOLRELIO.Data;
using SOLRELIO.DeviceUI.Mediators;
using SOLRELIO.DTM;
using SOLRELIO.Util;
using SOLRELIO.Delegates;


//<summary>
// Mediator Class to calculate and  update MAC address
//</summary>
namespace DTMWPGBL
{
    /// <summary>
    /// A mediator that is registered with Device Control DTM UI controller.  It is
    /// instantiated and called by the UI Controller to facilitate the interactions
    /// between DPWS controls and device DTM.
    /// </summary>
    public class MACAddressMediator : WidgetMediatorBase, IWidgetMediator
    {
        //#region Definition of the constructor.
        public MACAddressMediator (string name, IWidgetController dataConfiguration, ILogger logger)
         : base(name, dataConfiguration, logger)
        {
         //empty     
        }
        //#endregion

        //<summary>
        // Overridden method that activates the widget to perform various actions once the widget is activated.
        // Performs following actions when this method is called:
        //1. This method is implementation of OnWidgetActivate method.
        //2. This method is triggered when widget is activated
        //3. It reads values "DevTypeCodeExp" and  "device_id" using Async read call.
        //4. DevTypeCodeExp, device_id is read and  value is converted to byte One Byte at a time
        //that is  DeviceType  is converted to 2 bytes. DeviceID is converted to 3 bytes.
        //5. These converted values are concatenated to form static expanded serial number.
        //6. Calculated MAC address is the static expanded serial number of device.
        //7. Calculated MAC address is displayed as  a read only value on UI by setting the value as label value.
        //</summary>
        
        public override void OnWidgetActivate()
        {
            //<summary>
            //Local Variables
            //hex = to store hexadecimal value
            //buffer_in = the byte currently being converted
            //remainder = stores remainder
            //quotient = stores quotient
            //deviceTypeCode = parsed expanded device type code
            //deviceId =integer value set it to 0
            //</summary>
            int quotient;
            // Holds the int parsed from DevTypeCodeExp. Only its low 16 bits reach the address, so
            // a parsed value above 0xFFFF loses its upper bits without any error.
            int deviceTypeCode;
            int buffer_in = 0;
            int remainder = 0;
            // Fixed leading prefix of every address built here. Five two-digit groups follow, each
            // with its own separator, giving six groups in all.
            string macAddress = "00-1B-1E-";
            string hex = string.Empty; 
            string concate = string.Empty;           
            // Holds the parsed device_id. Only bits 0 to 23 are used, so any higher bits, or the
            // sign bit of a negative value, never show up in the address.
            int deviceId =0;            
            
            // This guard runs before the read is started. The callback checks the controller again
            // because it runs later, and the widget may have been torn down by then.
            if ((_WidgetController == null) || (_WidgetController.Device == null))
            {
                _Log.Error("MACAddressMediator :: Initialize : _WidgetController or _WidgetController.Device is Null", LogType.Error);
                return;
            }
            
            //<summary>        
            // Perform async read of expanded device type code
            // and device identifier for unique id.
            //<summary>
            ItemCollection itemCollection = new ItemCollection();
            // These item names must match the names in the callback's ResultCollection lookups, or
            // the indexer finds nothing.
            itemCollection.Add(new Item("DevTypeCodeExp"));
            itemCollection.Add(new Item("device_id"));
            // Asynchronous read, so this method returns before the address exists. The mac_address
            // label is written only from the callback, and only if every step succeeds.
            _WidgetController.ReadAsync(new OperationContext() { OperationMode = OperationMode.DeviceInitiated, Priority = Priorities.CONTROL },
                    itemCollection,
                    delegate(ReadResponse readResponse)
                    {
                        // The callback can run after the widget is gone. Any early return here
                        // leaves the label at whatever value it held before.
                        if ((_WidgetController == null) || (_WidgetController.Device == null))
                        {
                            _Log.Error("MACAddressMediator :: Initialize :  _WidgetController or _WidgetController.Device is Null", LogType.Error);
                            return;
                        }

                        // Every failure path below logs and returns without writing mac_address,
                        // so a failed read never shows a partial address.
                        if ((readResponse == null) || (readResponse.ResultCollection == null))
                        {
                            _Log.Error("MACAddressMediator :: Initialize :  readResponse or readResponse.ResultCollection is Null", LogType.Error);
                            return;
                        }
                        // The indexer is used without a Contains check. The later null check on
                        // devTypeExpValue only covers the value, because the result object is
                        // dereferenced here first.
                        if (readResponse.ResultCollection["DevTypeCodeExp"].Value == null)
                        {
                            _Log.Error("AfterSubscribe : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.Error);
                            return;
                        }                       
                        if (readResponse.ResultCollection["device_id"].Value == null)
                        {
                            _Log.Error("AfterSubscribe : ReadAsync or  ReadAsync.ResultCollection is Null.", LogType.Error);
                            return;
                        }
                        //#start 1-byte Or 2-nd Device ID  Conversion 
                        //<summary>
                        // Read "DevTypeCodeExp" using async read call i.e., first read device type code Expanded
                        // using read async read call
                        //<summary>                        
                        SOLRELIO.Data.ItemValueResult devTypeExpValue = readResponse.ResultCollection["DevTypeCodeExp"];
                        if ((devTypeExpValue == null) || (devTypeExpValue.Value == null))
                        {
                            _Log.Error("MACAddressMediator :: Initialize : DeviceTypeValue value is Null", LogType.Error);
                            return;
                        }
                        //<summary>
                        // Convert DeviceType to Int32  i.e., convert device type
                        // which is read in async read call into Int32 format
                        //<summary>
                        bool success=false;
                        // Values are parsed from their string form. A non-numeric string, or a
                        // number outside the int range, stops the whole build.
                        success= int.TryParse(devTypeExpValue.Value.ToString(), out deviceTypeCode);
                        if (success)
                        {
                            // A successful parse is logged at debug level, but with LogType.Error
                            // as the category.
                            _Log.Debug(String.Format("Converted '{0}' to {1}.", 
                           devTypeExpValue.Value, deviceTypeCode), LogType.Error);
                        }
                        else
                        {
                            _Log.Error(String.Format(" Failed to convert '{0}' for 1st Byte : Device Type .",
                                  devTypeExpValue.Value == null ? "<null>" : devTypeExpValue.Value), LogType.Error);
                            return;
                        }
                        /*step 1 -by taking device type code expanded and bit wise &  with 0xff00 --1. 
                         * So result = device type code expanded; byte after byte. as device type code expanded
                         *  is 2 byte address so consider each and every byte.
                         *step 2 - bit wise right  shift the result by 8*/
                        buffer_in = (deviceTypeCode & 0xff00) >> 8;

                        //<summary>
                        // Divide the 1-Byte and assign it to integer quotient
                        //</sumamry>
                        quotient = buffer_in / 16;

                        //<summary>
                        // Convert integer quotient to hexadecimal format and
                        // then assign  it to string  hex using ToString() method.
                        //</sumamry>
                        hex = quotient.ToString("X");

                        //<summary>
                        //Concatenate MAc address (string mac address) and  assign it 
                        // to string concate in hexadecimal, in 1- byte  format.
                        //</summary>                             
                        concate = string.Format("{0}{1}", macAddress, hex);

                        //<summary>
                        // Calculate remaider
                        //<summary>
                        remainder = buffer_in % 16;

                        //<summary>
                        // Convert integer remainder to hexadecimal format and
                        // then assign it to string hex using  ToString() method.
                        //<summary>
                        hex = remainder.ToString("X");

                        //<summary>
                        //Concatenate MAc address (string mac address) and  assign it
                        // to string concate in hexadecimal, in 2- bytes  format.
                        //<summary>
                        concate = string.Format("{0}{1}", concate, hex);
                                        
                        //<summary>
                        //Concatenate MAc address (string mac address)  and add '-'. 
                        //<summary>
                        concate = string.Format("{0}{1}", concate, "-");
                        
                        //#end  1-byte Or 2-nd Device ID  Conversion 


                        //#start 2-byte Or 3-rd Device ID  Conversion 
                
                        //<summary> Take only the low byte of device type code expanded to perform conversion
                                                
                        /*by taking device type code expanded and bit wise &  with 0xff -- 2. 
                         * So result = device type code expanded; byte after byte. as device type code expanded
                         *  is 2 byte address so consider each and every byte.*/
                        
                        success = false;
                        //<summary>  Convert DevTypeCodeExp to Int32
                        // and store this value in integer deviceTypeCode
                        // for calculation of 2nd Byte
                        //</summary>
                        
                        success = int.TryParse(devTypeExpValue.Value.ToString(), out deviceTypeCode);
                        // The type code string is parsed a second time here. The result is
                        // identical to the first parse, so neither this branch nor its failure
                        // return changes the outcome.
                        if (success)
                        {
                          // successfully parsed
                            _Log.Debug(String.Format("Converted '{0}' to {1}.", 
                           devTypeExpValue.Value, deviceTypeCode), LogType.Error);
                        }
                        else
                        {
                            _Log.Error(String.Format("Failed to convert '{0}' for 2nd Byte : Device Type .",
                                 devTypeExpValue.Value == null ? "<null>" : devTypeExpValue.Value), LogType.Error);
                            return;
                        }
                
                        //<summary>
                        // Take the low byte by bit wise &  with 0xff
                        //<summary>
                        buffer_in = (deviceTypeCode & 0xff);

                        //<summary>
                        //calculate the quotient  and store it in interger quotient.
                        //</sumamry>                       
                        quotient = buffer_in / 16;
                    
                        //<summary>
                        // Convert integer quotient to hexadecimal format
                        // and store it as string hex using ToString() method.
                        //</sumamry>
                        hex = quotient.ToString("X");

                        //<summary>
                        //Concatenate MAc address (string mac address)
                        // and  assign it to string concate in hexadecimal,  
                        // in 3- bytes and 4- bytes format.
                        //</summary>                        
                        concate = string.Format("{0}{1}", concate, hex);
                   
                        //<summary> Calculate remainder as % corresponds to remainder
                        //<summary>
                        remainder = buffer_in % 16;
                
                        //<summary>
                        // Convert integer remainder to hexadecimal format and store it in string hex.
                        //</sumamry>
                        hex = remainder.ToString("X");

                        //<summary>
                        //Concatenate MAc address (string mac address)and  assign it 
                        // to string concate in hexadecimal, 
                        // in 5- bytes and 6- bytes format.
                        //</summary>                           
                        concate = string.Format("{0}{1}", concate, hex);
                                    
                        //<summary>
                        //Concatenate MAc address (string mac address)and add '-' after
                        // hexadecimal 6 byte result. 
                        //</summary>
                        concate = string.Format("{0}{1}", concate, "-");
                       
                        //#end  2-byte Or 3-rd Device ID  Conversion 


                        //#start 3-byte Or 4-th Device ID - first byte  Conversion 

                        //<summary> Read "device_id" using async read call i.e.,Read device id 
                        // </summary> 
                        SOLRELIO.Data.ItemValueResult deviceID = readResponse.ResultCollection["device_id"];
                        // ResultCollection["device_id"] was already null-checked before the type
                        // code work began, so this check only repeats that guard.
                        if ((deviceID == null) || (deviceID.Value == null))
                        {
                            _Log.Error("MACAddressMediator :: ReadAsync : DeviceID value is Null", LogType.Error);
                            return;
                        }
                        //<summary>
                        //Convert read value from device ID to into 32-bit integer  and 
                        // store this value into integer  deviceId. 
                        //</sumamry>
                        success = false;
                        
                        // The device_id string is parsed again for each of its three bytes. Every
                        // parse gives the same int, and any one of them failing stops the build
                        // before the label is set.
                        success = int.TryParse(deviceID.Value.ToString(), out deviceId);
                        if (success)
                        {
                            _Log.Debug(String.Format("Converted '{0}' to {1}.-> First byte of Device ID ", 
                           deviceID.Value, deviceId), LogType.Error);
                        }
                        else
                        {
                            _Log.Error(String.Format( "Failed to convert '{0}' for 1st byte : Device ID .",
                                 deviceID.Value == null ? "<null>" : deviceID.Value), LogType.Error);
                            return;
                        }
                
                        //<summary>
                        // From device ID read take the first byte i.e., which is result of
                        //     unsigned int    buffer_in = (value[0]  << 16 | value[1]  << 8 | value[2]) & 0xff0000; 
                        //Perform & bit wise --1-- with 0xFF 0000 and bit wise right shift 16 times.
                        //</summary>
                        
                        buffer_in = (deviceId & 0xff0000) >> 16;

                        //<summary>
                        //So new buffer_in take only -- 1-- byte and convert that byte to 
                        // hexadecimal format. and asigned it to string hex using ToString() method.
                        // Then concatenate MAC address (string mac address) 
                        // and hex to get 2-byte hexadecimal result.
                        //</sumamry>
            
                        quotient = buffer_in / 16;
                        // The high nibble of this byte is written first, keeping the same digit
                        // order as the type code groups.
                        hex = quotient.ToString("X");
                        concate = string.Format("{0}{1}", concate, hex);
                
                        //<summary> Calculate remainder as hex % corresponds to remainder</summary>
                        remainder = buffer_in % 16;
                
                        //<summary>
                        // Convert integer remainder to hexadecimal format and
                        // then assign it to string hex using ToString() method.
                        //</sumamry>
                        hex = remainder.ToString("X");

                        //<summary>
                        //Concatenate MAc address (string mac address) and assign it 
                        // to string concate in hexadecimal, in 3- bytes  format.
                        //</summary>                             
                        concate = string.Format("{0}{1}", concate, hex);
                                            
                        //<summary>
                        //Concatenate MAc address (string mac address) and add '-' after
                        // 3- bytes structure (converted into 4-bytes). 
                        //</summary>
                        concate = string.Format("{0}{1}", concate, "-");
                      
                        //#end  3-byte Or 4-th Device ID - first byte - Conversion 

                        //#start 4-byte Or 5-th Device ID - second byte -  Conversion 

                        success = false;

                        //<summary>
                        // Convert the deviceId to Int32 and assign it to deviceID itself
                        //</sumamry>
                        success =  int.TryParse(deviceID.Value.ToString(), out deviceId);
                        if (success)
                        {
                            _Log.Debug(String.Format("Converted '{0}' to {1}.", 
                           deviceID.Value, deviceId), LogType.Error);
                        }
                        else
                        {
                            _Log.Error(String.Format( "Failed to convert '{0}' for 2nd byte : Device ID .",
                                 deviceID.Value == null ? "<null>" : deviceID.Value), LogType.Error);
                            return;
                        }
                     
                        /*From device ID read take the 2nd byte i.e., which is result of
                        * unsigned int    buffer_in = (value[0]  << 16 | value[1]  << 8  value[2]) & 0x00ff00; 
                        Perform & bit wise -- 2-- with 0xFF 00 and bit wise right shift 8 times*/
                        buffer_in = (deviceId & 0xff00) >> 8;
                
                        //<summary>
                        //calculate the quotient  and store it in interger quotient.
                        //</sumamry>
                        quotient = buffer_in / 16;
                
                        //<summary>
                        // Convert integer quotient to hexadecimal format and
                        // store it as a string hex.
                        //</sumamry>
                        hex = quotient.ToString("X");

                        //<summary>
                        //Concatenate MAc address (string mac address) and  assign it 
                        // to string concate in hexadecimal, in 4- bytes format.
                        //</summary>                           
                        concate = string.Format("{0}{1}", concate, hex);
                        
                        //<summary>
                        //calculate the remainder and store it as a integet remainder.
                        //</sumamry>
                        remainder = buffer_in % 16;
                
                        //<summary>
                        // Convert integer remainder to hexadecimal format and then
                        // store it a string hex.
                        //</sumamry>
                        hex = remainder.ToString("X");

                        //<summary>
                        //Concatenate MAc address (string mac address)and  assign it 
                        // to string concate in hexadecimal, 
                        //in 5- bytes and 6- bytes format.
                        //</summary>                           
                        concate = string.Format("{0}{1}", concate, hex);
                                    
                        //<summary>
                        //Concatenate MAc address (string mac address) and add '-' for 6 byte. 
                        //</summary>
                        concate = string.Format("{0}{1}", concate, "-");                        
                      
                        //#end 4-byte Or 5-th Device ID - second byte -  Conversion 

                        //#start 5-byte Or 6-th Device ID - third byte -  Conversion 

                        //<summary>
                        /*From device ID take byte3 (the 3rd byte) 
                        */
                        
                        success = false;
                        //<summary> 
                        // Convert the deviceId to Int32 and assign it to deviceID itself
                        //</sumamry>
                        success = int.TryParse(deviceID.Value.ToString(), out deviceId);
                        if (success)
                        {
                            _Log.Debug(String.Format("Converted '{0}' to {1}.", 
                           deviceID.Value, deviceId), LogType.Error);
                        }
                        else
                        {
                            _Log.Error(String.Format( "Failed to convert '{0}' for 3rd byte : Device ID .",
                                deviceID.Value == null ? "<null>" : deviceID.Value), LogType.Error);
                            return;
                        }
                     
                        /*From deviceID read take the 3rd byte i.e., which is result of
                        * unsigned int    buffer_in = (value[0]  << 16 | value[1]  << 8  value[2]) & 0x0000ff; 
                        Perform & bit wise -- 3-- with 0xFF  i.e., without right shift, 
                        this will give us a byte from the operation. Which is nothing but, 
                        the third byte of device ID. */
                        
                        buffer_in = (deviceId & 0xff);

                        //<summary>
                        // calculate the quotient  and store it in interger quotient
                        //<summary>
                        quotient = buffer_in / 16;

                         //<summary>
                         //Convert integer quotient to hexadecimal format and then add
                         //I.e., store this value in string hex and 
                         //calculated bytes 0 to 4 in string mac address.
                         //</sumamry>
                         hex = quotient.ToString("X");
                         // The separators fall only between groups, so the finished string has 6
                         // groups and 17 characters. For type code 0xE12A and id 0x123456 the
                         // result is "00-1B-1E-E1-2A-12-34-56" read group by group after the
                         // prefix.
                         concate = string.Format("{0}{1}", concate, hex);
                        
                         // < summary>
                         //calculate the remainder and store it as a integet remainder.
                         //</summary>
                         remainder = buffer_in % 16;
                
                        //<summary>
                        // Convert integer remainder to hexadecimal format and then assign it to string hex.
                        //</sumamry>
                        hex = remainder.ToString("X");

                        //<summary>
                        //Concatenate MAc address (string mac address) and  assign it 
                        // to string concate in hexadecimal, in 6- bytes format.
                        //</summary>                             
                        concate = string.Format("{0}{1}", concate, hex);

                        //#end 5-byte Or 6-th Device ID - third byte -  Conversion 

                        //#Display mac_address to Label
                            if (concate != null)
                            {
                                // The label is updated only here, at the end of a fully successful
                                // build. concate can never be null at this point, so the check
                                // always passes.
                                _WidgetController.SetValue("mac_address", concate);
                            }                           
                

                    }
            );//ReadAsync ends
        }
    }//MACAddressMediator class ends
}//DTMWPGBL namespace ends
