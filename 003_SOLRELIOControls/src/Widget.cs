using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using SOLRELIO.Device;

using SOLRELIO.UI;
using SOLRELIO.Core;
using SOLRELIO.Common;
using SOLRELIO.Actions;
using SOLRELIO.ErrorMsgs;
using SOLRELIO.Util;
using SOLRELIO.Attachments;
using SOLRELIO.Scheduler;
using SOLRELIO.Conditions;
using SOLRELIO.ProcessingPipes;
using SOLRELIO.Procedures;
using SOLRELIO.DataReporting;
using SOLRELIO.Configuration;

using System.Windows.Threading;
using SOLRELIO.ShortCutKeys;
using SOLRELIO.Statistics;
using SOLRELIO.Common.Services;
using SOLRELIO.UserServices.Security;
using SOLRELIO.Reporting;
using SOLRELIO.UserServices.Notification;
using SOLRELIO.UI.Framework;

namespace SOLRELIO.Controls
{
}
