/*
 * Pairs a title and an icon name with a target Type.
 */
using System;

namespace VelnoZa.Models
{
  public  class MasterPageItem
    {
        public string Title { get; set; }
        public string Icon { get; set; }
        public Type TargetType { get; set; }
    }
}
