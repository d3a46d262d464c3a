/*
 * Pairs the main text of a question with a Save callback that takes a boolean.
 */
using System;

namespace Ralsanex.Olx.Core.Models
{
    public class QuestionMessageValue : NotifierObject
    {
        public QuestionMessageValue()
        {

        }

        public string MainText { get; set; }

        public Action<bool> Save { get; set; }

    }
}
