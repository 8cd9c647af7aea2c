/*
 * Workflow activity that pauses on a bookmark named by BookmarkName and, when the host resumes
 * that bookmark, stores the resumed value in Input.
 */
using System;
using System.Activities;

namespace belvoVel.BusinessLogic.WorkFlow
{
    // Pause on X state until operator does something
    public sealed class WizardStep<T> : NativeActivity<T>
    {
        public InArgument<string> BookmarkName { get; set; }

        public OutArgument<T> Input { get; set; }

        protected override void Execute(NativeActivityContext context)
        {
            string bookmarkName = context.GetValue(this.BookmarkName); 
            context.CreateBookmark(bookmarkName, new BookmarkCallback(Continue));
            Console.Out.WriteLine(bookmarkName);
        }

        private void Continue(NativeActivityContext context, Bookmark bookmark, object obj)
        {
            // The resumed value is cast to T, so a value of another type, such as WizardHost's
            // string command with a non-string T, throws InvalidCastException.
            this.Input.Set(context, (T)obj);
        }

        protected override bool CanInduceIdle
        {
            get
            {
                return true;
            }
        }
    }
}
