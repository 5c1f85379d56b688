namespace VelnoZa.Droid {
    
    
    public partial class Resource {
        
        /// <summary>Table <c>style</c>.</summary>
        public partial class Style {
            
            static Style() {
                global::Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Style() {
            }
        }
    }
}
