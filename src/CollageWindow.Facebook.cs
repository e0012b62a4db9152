/*
 * Handles completion of an asynchronous Facebook post. On cancel or error it ends the busy state
 * and reports failure. On success it reads a member from the result and makes a second call
 * through a new FacebookClient built from an application property. If that response yields a
 * non-empty link, it offers to open the link. Member access and calls are bound by name at runtime
 * through hand-built C# dynamic call sites, and UI work is marshalled to the window's dispatcher.
 */
using System;
using Microsoft.CSharp.RuntimeBinder;
using System.Diagnostics;
using System.Dynamic;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Facebook;


namespace App.Printing {
    public partial class CollageWindow : Window {
        /// <summary>
        /// shared ends true only when the completion prompt is queued; cancel, error, a null or
        /// empty link, or any exception inside the try all fall through to ShareFailed below.
        /// </summary>
        private void fb_PostCompleted(object sender, Facebook.FacebookApiEventArgs e) {
            bool shared = false;
            if (e.Cancelled || e.Error != null) {
                // EndBusy gets a null message here, against a PackedStrings text on the success
                // path.
                this.Dispatcher.Invoke(DispatcherPriority.Send, new Action<string>(EndBusy), null);
            }
            else {
                this.Dispatcher.Invoke(DispatcherPriority.Send, new Action<string>(EndBusy), PackedStrings.ReadPackedString(4274));
                try {
                    object result = e.GetResultData();
                    object path = GetDynamicMember(result, PackedStrings.ReadPackedString(4317));
                    // The (string) cast throws if the stored property is not a string; the catch
                    // absorbs it, so the failure path runs.
                    FacebookClient client = new Facebook.FacebookClient((string)Application.Current.Properties[PackedStrings.ReadPackedString(4322)]);
                    object parameters = new ExpandoObject();
                    SetDynamicMember(parameters, PackedStrings.ReadPackedString(4361), PackedStrings.ReadPackedString(4374));
                    // The method name and the runtime types of path and parameters decide which
                    // client overload binds.
                    object response = InvokeClientMember(client, PackedStrings.ReadPackedString(4389), path, parameters);
                    dynamic link = GetDynamicMember(response, PackedStrings.ReadPackedString(4396));
                    // A non-string link makes the (string) cast throw, which is caught and treated
                    // as failure.
                    if (link != null && ((string)link).Length > 0) {
                        shared = true;
                        // Because the link is passed as object, the dispatcher method and its
                        // overload are chosen from the link's runtime type.
                        InvokeDispatcherMember(PackedStrings.ReadPackedString(4405), DispatcherPriority.Send, new Action<string>(ShowShareCompleted), (object)link);
                    }
                } catch (Exception ) {
                }
            }
            if (!shared) {
                this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action<string>(ShareFailed), null);
            }
        }

        /// <summary>
        /// Creates and binds a new call site on every call, resolving the member as if written
        /// inside CollageWindow; an unresolvable member raises RuntimeBinderException.
        /// </summary>
        private static object GetDynamicMember(object target, string name) {
            CallSite<Func<CallSite, object, object>> site = CallSite<Func<CallSite, object, object>>.Create(
                Binder.GetMember(CSharpBinderFlags.None, name, typeof(CollageWindow), new[] {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
            return site.Target(site, target);
        }

        /// <summary>
        /// The value is bound with its static type string, so the assignment does not depend on its
        /// runtime type.
        /// </summary>
        private static void SetDynamicMember(object target, string name, string value) {
            CallSite<Func<CallSite, object, string, object>> site = CallSite<Func<CallSite, object, string, object>>.Create(
                Binder.SetMember(CSharpBinderFlags.None, name, typeof(CollageWindow), new[] {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null)
                }));
            site.Target(site, target, value);
        }

        /// <summary>
        /// client is bound by its static type FacebookClient, while path and parameters bind by
        /// their runtime types.
        /// </summary>
        private static object InvokeClientMember(FacebookClient client, string name, object path, object parameters) {
            CallSite<Func<CallSite, FacebookClient, object, object, object>> site = CallSite<Func<CallSite, FacebookClient, object, object, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.None, name, null, typeof(CollageWindow), new[] {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
            return site.Target(site, client, path, parameters);
        }

        /// <summary>
        /// ResultDiscarded lets a void or value-returning dispatcher method match, and argument
        /// alone binds by runtime type.
        /// </summary>
        private void InvokeDispatcherMember(string name, DispatcherPriority priority, Action<string> action, object argument) {
            CallSite<Action<CallSite, Dispatcher, DispatcherPriority, Action<string>, object>> site = CallSite<Action<CallSite, Dispatcher, DispatcherPriority, Action<string>, object>>.Create(
                Binder.InvokeMember(CSharpBinderFlags.ResultDiscarded, name, null, typeof(CollageWindow), new[] {
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType | CSharpArgumentInfoFlags.Constant, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.UseCompileTimeType, null),
                    CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null)
                }));
            site.Target(site, this.Dispatcher, priority, action, argument);
        }

        /// <summary>
        /// The message argument is ignored and only the share status is updated.
        /// </summary>
        private void ShareFailed(string message) {
            shareStatus.ShareFailed();
        }
        private void ShowShareCompleted(string link) {
            MessageBoxResult result = MessageBox.Show(PackedStrings.ReadPackedString(4418), PackedStrings.ReadPackedString(4622), MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes) {
                // Process.Start passes the link string to the shell, which opens it with its
                // default handler.
                Process.Start(link);
            }
        }
    }
}
