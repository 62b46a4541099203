namespace RenbeLia.CloudService {
public partial class CSBuildMessage {
}
}
