/*
 * Makes the application single-instance: the form passed to the constructor becomes the main form,
 * and a later launch raises StartupNextInstance in the running process instead of starting a
 * second copy. The handler brings the window forward, passes the new launch's second command-line
 * entry to FormMain.setArgs, and restores the window.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Windows.Forms;

namespace garmeFen
{
    class ApplicationController : WindowsFormsApplicationBase
    {
        private Form mainForm;

        public ApplicationController(Form form)
        {
            mainForm = form;
            this.IsSingleInstance = true;
            this.StartupNextInstance += this_StartupNextInstance;
        }

        void this_StartupNextInstance(object sender, StartupNextInstanceEventArgs e)
        {
            // Each step has its own try, so a failure in one still lets the later steps run.
            try
            {
                e.BringToForeground = true;
            }
            catch (Exception)
            {
            }
            try
            {
                // The window is minimized here and set back to Normal after Show, so it ends up
                // visible and restored whatever state it was in.
                mainForm.WindowState = FormWindowState.Minimized;
                // Only the entry at index 1 is passed on, and only when the command line has at
                // least two entries.
                if (e.CommandLine != null && e.CommandLine.Count >= 2)
                {
                    FormMain f = (FormMain)mainForm;
                    if (f != null)
                    {
                        f.setArgs(e.CommandLine[1]);
                    }
                }
            }
            catch (Exception)
            {
            }
            try
            {
                mainForm.Show();
            }
            catch (Exception)
            {
            }
            try
            {
                mainForm.WindowState = FormWindowState.Normal;
            }
            catch (Exception)
            {
            }
        }

        protected override void OnCreateMainForm()
        {
            // Hands the constructor's form to the framework, which shows it when Run starts.
            this.MainForm = this.mainForm;
        }
    }
}
