/*
 * A window view model built on CustomBaseWindowViewModel; constructing it runs the base class's
 * SharedCommandsInit and then this class's own Init_Commands, and neither Init_Commands nor
 * Register_MessageNotifications contains any statements.
 */
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using System.Windows.Threading;

using System.Dynamic;

using RENBERA.PDFSignerPlus;
using RENBERA.PDFSignerPlus.ViewModel.New;
using System.Windows.Controls.Primitives;
using GemBox.Pdf;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;

#pragma warning disable CS1591

namespace RENBERA.PDFSignerPlus.ViewModel
{
    class ExampleTemplateViewModel : CustomBaseWindowViewModel
    {

        public ExampleTemplateViewModel()
        {
            SharedCommandsInit();
            Init_Commands();
        }

        public void Init_Commands()
        {

        }


        /// <summary>
        /// Not called from the constructor, so a caller has to invoke it separately.
        /// </summary>
        public void Register_MessageNotifications()
        {
           
        }


    }
}
