/*
 * Declares the callback shape that receives a notification type together with a keyed set of
 * accompanying data.
 */
using CentralManagement.Common.Enums;
using Velneto.RISr2.Lib.LogWriter;
using Microsoft.AspNet.SignalR.Client;
using System.Collections.Generic;

namespace CentralManagement.Client
{
    public delegate void CMNotificationHandler(CMNotificationTypeEnum notification, Dictionary<string, object> data);
}
