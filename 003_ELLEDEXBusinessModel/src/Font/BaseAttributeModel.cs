/*
 * Base for text attribute spans: a Range plus an abstract Clone.
 */
using ELLEDEX.Business.Model.Basic;
using System;

namespace ELLEDEX.Business.Model.Font
{
    public abstract class BaseAttributeModel
    {
        public Range Range { get; set; }

        public abstract BaseAttributeModel Clone();

    }
}
