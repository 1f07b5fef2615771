/*
 * Checks the conversions into the shared Result. These cover reading DomainId from claims, turning
 * a framework BusinessResult into error types and warnings, and getting FluentValidation failures
 * back as the errors declared on their rules. They also cover reading the errors of an HTTP error
 * answer.
 */
using System.Net;
using System.Security.Claims;
using FluentValidation;
using Lanlavik.Data;
using Lanlavik.PV.Shared.ErrorHandler;
using Lanlavik.PV.Shared.Extensions;
using Lanlavik.PV.Shared.Infrastructure.HttpResponses;
using Xunit;

namespace Lanlavik.PV.Shared.Tests;

/// <summary>
/// Claims, framework results, validation failures and error answers turned into the shared Result.
/// </summary>
public class ResultTests
{
    [Theory]
    [InlineData("42", true, 42, null)]
    [InlineData(null, false, 0, "DomainId.NotFound")]
    [InlineData("forty-two", false, 0, "DomainId.Invalid")]
    public void GetDomainId_reads_the_DomainId_claim(string? claim, bool success, int domainId, string? errorCode)
    {
        var identity = new ClaimsIdentity("test");
        if (claim is not null)
            identity.AddClaim(new Claim("DomainId", claim));

        var result = new ClaimsPrincipal(identity).GetDomainId();

        Assert.Equal(success, result.IsSuccess);
        if (success)
            Assert.Equal(domainId, result.Value);
        else
            Assert.Equal(errorCode, Assert.Single(result.Errors).Code);
    }

    [Fact]
    public void A_framework_result_keeps_its_kinds_as_error_types_and_warnings()
    {
        var failed = new BusinessResult();
        failed.AddError(404, "missing");
        // 404 maps to NotFound, while 999 falls back to Failure.
        failed.AddError(999, "broken");
        var warned = new BusinessResult<string>("value");
        warned.AddWarning(7, "careful");

        var failure = failed.ToResult();
        var success = warned.ToResult();

        Assert.Equal([ErrorType.NotFound, ErrorType.Failure], failure.Errors.Select(e => e.ErrorType));
        Assert.Equal("value", success.Value);
        // The warning's number 7 becomes its code as the text "7".
        Assert.Equal(Warning.Create("7", "careful"), Assert.Single(success.Warnings));
    }

    private sealed record Named(string Name);

    private sealed class NamedValidator : AbstractValidator<Named>
    {
        /// <summary>
        /// WithResultError attaches the Error to the rule, so a failure comes back with the
        /// Forbidden type and this code.
        /// </summary>
        public NamedValidator() => RuleFor(x => x.Name).NotEmpty().WithResultError(Error.Forbidden("Name.Forbidden", "No name."));
    }

    [Fact]
    public void Validation_failures_come_back_as_the_errors_they_were_declared_with()
    {
        var errors = new NamedValidator().Validate(new Named("")).ToErrors();

        var error = Assert.Single(errors);
        Assert.Equal((ErrorType.Forbidden, "Name.Forbidden"), (error.ErrorType, error.Code));
    }

    [Fact]
    public async Task An_error_answer_whose_body_is_a_json_array_keeps_the_error_type_of_its_status()
    {
        // The body is a bare JSON array, not a problem object.
        using var response = new HttpResponseMessage(HttpStatusCode.NotFound) { Content = new StringContent("[\"No such field.\"]") };

        var error = Assert.Single(await HttpResponseExtensions.GetErrorMessageFromResponse(response));

        // The error type comes from the 404 status, and the raw body text is kept as the message.
        Assert.Equal((ErrorType.NotFound, "[\"No such field.\"]"), (error.ErrorType, error.Message));
    }
}
