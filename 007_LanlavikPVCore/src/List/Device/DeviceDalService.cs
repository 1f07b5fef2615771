/*
 * Reads the device, device brand and file format lookup tables of PV_System into lists wrapped in
 * a BusinessResult. Each of the three methods follows the same pattern. It starts the result with
 * an empty list and opens a DataAccessSession on the given connection, bound to that result. It
 * then adds one lookup object per row read, and completes the session only while the result still
 * reports success. The static class holds no fields, so the methods share no state and can be
 * called in any order.
 */
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Wanaka.Device;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Device
{
    public static class DeviceDalService
    {

        #region Load Devices
        /// <summary>
        /// Value starts as an empty list, so a table with no rows yields an empty list and not a
        /// missing one.
        /// </summary>
        public static BusinessResult<List<LookupDevice>> LoadDevices(ConnectBase connect)
        {            
            BusinessResult<List<LookupDevice>> result = new()
            {
                Value = new()
            };

            // The session is bound to result, whose success is checked before Complete. Leaving
            // the block without Complete disposes the session uncompleted.
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(connect, result))
            {
                using var dacSelectDevices = session.CreateSqlCommand($@"SELECT Id, Name, Code, DeviceBrandId, FormatFileId FROM PV_System.Device");

                using var dataReader = dacSelectDevices.ExecuteReader();
                while (dataReader.Read())
                {
                    // Columns are read by name, so the order of the SELECT list does not matter.
                    result.Value.Add(new LookupDevice
                    {
                        Id = dataReader.GetValue<int>("Id"),
                        Name = dataReader.GetStringValue("Name"),
                        Code = dataReader.GetStringValue("Code"),
                        DeviceBrandId = dataReader.GetValue<int>("DeviceBrandId"),
                        FormatFileId = dataReader.GetValue<int>("FormatFileId")
                    });
                }
                // Complete is skipped when the result already reports a failure.
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }      

        /// <summary>
        /// Same pattern as LoadDevices, reading Id, Name and Code from PV_System.DeviceBrand.
        /// </summary>
        public static BusinessResult<List<LookupDeviceBrand>> LoadDeviceBrands(ConnectBase connect)
        {            
            BusinessResult<List<LookupDeviceBrand>> result = new()
            {
                Value = new()
            };

            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(connect, result))
            {
                using var dacSelectDeviceBrands = session.CreateSqlCommand($@"SELECT Id, Name, Code FROM PV_System.DeviceBrand");

                using var dataReader = dacSelectDeviceBrands.ExecuteReader();
                while (dataReader.Read())
                {
                    result.Value.Add(new LookupDeviceBrand
                    {
                        Id = dataReader.GetValue<int>("Id"),
                        Name = dataReader.GetStringValue("Name"),
                        Code= dataReader.GetStringValue("Code"),                    
                    });
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }      

        /// <summary>
        /// Same pattern again, reading PV_System.FormatFile into LookupFileFormat items.
        /// </summary>
        public static BusinessResult<List<LookupFileFormat>> LoadFileFormats(ConnectBase connect)
        {            
            BusinessResult<List<LookupFileFormat>> result = new()
            {
                Value = new()
            };
            
            using (DataAccessSession<SqlDataExceptionHandler<object>> session = new(connect, result))
            {
                using var dacSelectFormatFiles = session.CreateSqlCommand($@"SELECT Id, Name, Code FROM PV_System.FormatFile");

                using var dataReader = dacSelectFormatFiles.ExecuteReader();
                while (dataReader.Read())
                {
                    result.Value.Add(new LookupFileFormat
                    {
                        Id = dataReader.GetValue<int>("Id"),
                        Name = dataReader.GetStringValue("Name"),
                        Code = dataReader.GetStringValue("Code"),
                    });
                }
                if (result.IsSuccess)
                {
                    session.Complete();
                }
            }
            return result;
        }

        #endregion

    }
}
