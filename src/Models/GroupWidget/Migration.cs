/*
 * Builds models from a component element of an XML layout. One method reads size and position into
 * a Group and offsets the position by the parent's. The other hands each child component element
 * to SupportedModels and gathers the results into one Component. The DatabaseContext given at
 * construction is used only to build that SupportedModels parser.
 */
using System.Xml.Linq;
using CyleRia.Models.Migration;


namespace CyleRia.Models.GroupWidget;

public class Migration
    {

        private readonly DatabaseContext _context;

        public Migration(DatabaseContext context)
        {
            _context = context;
        }


        /// <summary>
        /// Properties missing from the XML leave the Group's default size and position untouched.
        /// </summary>
        public object parseComponentProperties(XElement component, int? parentX=0, int? parentY=0)
        {
            var groupObject = new Group();

            var properties = component.Element("properties").Elements("property");


            // this is for the width
            var width = Helper.parseXMLElement(properties, "int", "width");
            if(width != null){
                groupObject.size.width = width;
            }
            

            // this is for the height
            var height = Helper.parseXMLElement(properties, "int", "height");
            if(height != null){
                groupObject.size.height = height;
            }
                

            // this is for the x
            var x = Helper.parseXMLElement(properties, "int", "x");
            // x is relative to the parent, so x 10 with parentX 100 stores 110; a null parentX
            // makes the sum null.
            if(x != null){
                groupObject.position.x = x + parentX;
            }
                
           

            // this is for the y
            var y = Helper.parseXMLElement(properties, "int", "y");
            if(y != null){
                groupObject.position.y = y + parentY;
            }    

            return groupObject;        
        }


         public object parseChildComponents(XElement component, int parentX, int parentY)
        {
            var thisComponent = new Component();

            var components = component.Elements("component");

            var supportedModels = new SupportedModels(this._context);

            foreach(var xmlComponent in components) {

                var itemsComponent = supportedModels.parser(xmlComponent, parentX, parentY);
              
                thisComponent.items.Add(itemsComponent);
            }

            // An empty list keeps the starting count; otherwise count grows by the item count plus
            // one, so three items add four.
            if(thisComponent.items.Count == 0 ) {
                thisComponent.count = thisComponent.count + thisComponent.items.Count; 
            }else {
                thisComponent.count = thisComponent.count + thisComponent.items.Count + 1;
            }

            return thisComponent;
        }
    
    }
