/*
 * Holds a template listing: Skip and Count integers plus an array of templates, each with id,
 * name, created and updated times, type, category, measurement types, language and metadata of any
 * shape.
 */
using System;

namespace Ralsanex.TestFlow.Plugin.OLX.Model
{
    public class TemplateResponseModel
    {
        public int Skip { get; set; }
        public int Count { get; set; }
        public Template[] Templates { get; set; }

        public class Template
        {
            public string TemplateId { get; set; }
            public string Name { get; set; }
            public DateTime Created { get; set; }
            public DateTime Updated { get; set; }
            public string Type { get; set; }
            public string Category { get; set; }
            public string[] MeasurementType { get; set; }
            public string Language { get; set; }
            public object Metadata { get; set; }
        }


    }
}
