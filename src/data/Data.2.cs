namespace galvevik.device.reg.aadhaar.data
{
    using System.ServiceModel;
    using System.ServiceModel.Web;
}
