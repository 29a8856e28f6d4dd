/*
 * Checks that URLUtils.GetRelativeURI keeps the path and query after an http host, and throws
 * InvalidOperationException for an ftp scheme or a bare host.
 */
using System;
using Xunit;

public class RequestPipelineTests {
    [Fact]
    public void RequestHashUsesThePathAfterTheHost() {
        Assert.Equal("/api/v2/users/tags?x=1", URLUtils.GetRelativeURI("http://127.0.0.1:8080/api/v2/users/tags?x=1"));
        Assert.Throws<InvalidOperationException>(() => URLUtils.GetRelativeURI("ftp://host/path"));
        Assert.Throws<InvalidOperationException>(() => URLUtils.GetRelativeURI("http://host"));
    }
}
